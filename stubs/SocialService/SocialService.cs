// Stand-in for the video-sharing sign-in and upload service. It reaches no server: sign-in is
// always refused, so no user is signed in, no service information is handed out and no upload
// starts.
using System;
using System.Collections.Generic;

namespace SocialService
{
    public enum CheckAuthMode
    {
        CheckAuthMode_AuthConnection,
        CheckAuthMode_CheckConnectionOnly,
    }

    public enum YouTubeUploadState
    {
        YouTubeUpload_BeginUpload,
        YouTubeUpload_Uploading,
        YouTubeUpload_Finished,
        YouTubeUpload_NetError,
        YouTubeUpload_ServiceError,
        YouTubeUpload_UnknownError,
    }

    /// <summary>
    /// One report of an upload: its state and, while uploading, the part done from 0 to 1.
    /// </summary>
    public class UploadCallbackMessage
    {
        public YouTubeUploadState enumState;
        public float fRatio;
    }

    public delegate void UploadCallback(UploadCallbackMessage message);

    public class YoutubeService
    {
        // The service's return codes, as the caller reads them.
        private const int SC_SUCCEED = 10;
        private const int SC_NO_INIT = 12;
        private const int SC_NO_AUTH = 19;

        private bool _initialized = false;

        public void Init()
        {
            _initialized = true;
        }

        public int CheckConnection()
        {
            return _initialized ? SC_SUCCEED : SC_NO_INIT;
        }

        /// <summary>
        /// Sign-in is refused in every mode.
        /// </summary>
        public int CheckAuthentication(IntPtr ownerWindow, CheckAuthMode mode, string reserved)
        {
            return _initialized ? SC_NO_AUTH : SC_NO_INIT;
        }

        /// <summary>
        /// No user is signed in, so there is no user name or category list to fill in.
        /// </summary>
        public bool GetServiceInfo(Dictionary<string, string> userInfo, Dictionary<string, List<string>> userSettings)
        {
            return false;
        }

        public void Logout()
        {
        }

        /// <summary>
        /// Nothing is uploading, so there is nothing to cancel.
        /// </summary>
        public void CancelByUser()
        {
        }

        public void CallBackSupply(int action)
        {
        }

        /// <summary>
        /// Refused as not signed in; the callback is never called.
        /// </summary>
        public int UploadVideo(Dictionary<string, string> inputParams, UploadCallback callback, string tempFolder)
        {
            return _initialized ? SC_NO_AUTH : SC_NO_INIT;
        }
    }
}
