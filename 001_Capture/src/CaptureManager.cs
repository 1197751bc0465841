/*
 * Exposes a static facade over a capture, playback and export engine, where each public static
 * method forwards to the private instance in _instance. That instance keeps native pointers in
 * dictionaries keyed by device ID string. Cameras, microphones and recorders are looked up by ID
 * and cast back to native structures before calls into the recorder, player, exporter and bridge
 * layers. Playback commands choose the preview or main player from a boolean flag. Each exporter
 * pointer is checked under its own lock object. Results from native code reach the UI through
 * static delegate fields, and nothing is raised when no handler is attached.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Capture
{
	public partial class CaptureManager : IDisposable
	{
		/// <summary>
		/// Static delegate fields invoked by OnErrorOccured, OnAudioEndPointChanged and
		/// OnOcrFinished; a null field means the notification is dropped.
		/// </summary>
		public static ErrorOccuredEventHandle ErrorOccuredEvent;
		public static AudioEndPointChangeEventHandle AudioEndPointChangeEvent;
		public static OcrFinishedEventHandle OcrFinishedEvent;

		/// <summary>
		/// Callbacks through which the engine pulls timeline documents and pushes frames: Deliver
		/// returns false and the Refresh methods do nothing while the matching field is null.
		/// </summary>
		public static DeliverEventHandle DeliverEvent;
		public static PreviewEventHandle PreviewEvent;
		public static GetDocumentEventHandle GetDocumentEvent;
		public static GetAudioDocumentEventHandle GetAudioDocumentEvent;

		/// <summary>
		/// Every static entry point dereferences this field, so calling any of them while it is
		/// null throws NullReferenceException.
		/// </summary>
		static CaptureManager _instance = null;

		IntPtr _selectedCamera;
		
		/// <summary>
		/// Main and preview player handles; the playback methods choose between them by bIsPreview,
		/// and _SetVolume applies the stored volume to whichever is non-null.
		/// </summary>
		unsafe void* m_pPlayerInstance;
		unsafe void* m_pPreviewPlayer;

		string _videoStoreFolder;
        string _audioStoreFolder;

       /// <summary>
       /// Last volume passed to SetVolume, returned by the parameterless GetVolume without querying
       /// either player.
       /// </summary>
       int m_nVolume;

        StartType m_StartType;

		/// <summary>
		/// Native recorder pointers keyed by device ID; _Wait and the audio branch of _StopRecord
		/// release entries and also take them out of the map.
		/// </summary>
		readonly Dictionary<string, IntPtr> _recorders = new Dictionary<string, IntPtr>();
        /// <summary>
        /// Camera pointers keyed by device ID; the presence of a key is what _IsCameraCreated and
        /// the blocking _Connect treat as a created camera.
        /// </summary>
        readonly Dictionary<string, IntPtr> _cameras = new Dictionary<string, IntPtr>();
        readonly Dictionary<string, FrameData> _chromakeyPreviewImage = new Dictionary<string, FrameData>();

		/// <summary>
		/// English text mapped to translated text; GetMultiLanguage falls back to the English key
		/// when no entry exists.
		/// </summary>
		readonly Dictionary<string, string> _multiLanguage = new Dictionary<string, string>();

		/// <summary>
		/// _Remove only appends IDs to these lists and does not deduplicate them, so removing the
		/// same ID twice stores it twice.
		/// </summary>
		readonly List<String> _removedCameras = new List<string>();
		readonly Dictionary<String, IntPtr> _microphones = new Dictionary<string, IntPtr>();
		readonly List<String> _removedMicrophones = new List<string>();

		/// <summary>
		/// Maps each PropertyID to a numeric index, filled by _InitPropertyMap.
		/// </summary>
		readonly Dictionary<PropertyID, int> _PropertyMap = new Dictionary<PropertyID, int>();

		unsafe IMCECleaner* m_pCleaner;
		unsafe IMCEDocument* m_pMCEDoc;
		unsafe IMCEDocument* m_pMCEPrevDoc;
        unsafe IMCEDocument* m_pAudioDoc;
		unsafe CMCEExporter* m_pExporter;
		unsafe CMCEExporter* m_pExporterForKeystroke;
        /// <summary>
        /// Lock objects paired with m_pExporter and m_pExporterForKeystroke; _CancelExport tests
        /// and uses each pointer only while holding its lock.
        /// </summary>
        object m_pExporterLock;
        object m_pExporterLockForKeystroke;
		unsafe IDeviceCheck* _canon_camera;

		ProjectSetting m_Proj;
		unsafe std.MonitorInfoBlock* _MoniterInfo;
		/// <summary>
		/// Bridge handle set by StartMCEBridge and cleared by StopMCEBridge; m_pSample holds the
		/// black frame created alongside it.
		/// </summary>
		unsafe void* m_pBridgeInst;
		unsafe ISampleBuffer* m_pSample;
        unsafe ISampleBuffer* m_pSeekSample;

		string _audioThumbnailImagePath;

		/// <summary>
		/// Private constructor, so callers go through the static methods rather than creating
		/// instances.
		/// </summary>
		private CaptureManager() { }

		[return: MarshalAs(UnmanagedType.U1)]
		bool _IsDSLRDevice(String deviceID)
		{
			return deviceID.Contains("Canon") || deviceID.Contains("Nikon");
		}

		/// <summary>
		/// Indices run from 0 to 30 in three groups, and 18 and 22 are not assigned; calling this
		/// again just overwrites the same keys with the same values.
		/// </summary>
		void _InitPropertyMap()
		{
			//video
			_PropertyMap[PropertyID.Brightness] = 0;
			_PropertyMap[PropertyID.Contrast] = 1;
			_PropertyMap[PropertyID.Hue] = 2;
			_PropertyMap[PropertyID.Saturation] = 3;
			_PropertyMap[PropertyID.Sharpness] = 4;
			_PropertyMap[PropertyID.Gamma] = 5;
			_PropertyMap[PropertyID.WhiteBalance] = 6;
			_PropertyMap[PropertyID.BacklightCompensation] = 7;
			_PropertyMap[PropertyID.Gain] = 8;
			_PropertyMap[PropertyID.AntiFlicker] = 9;
			_PropertyMap[PropertyID.Useless_VideoProcAmp] = 10;

			//camera
			_PropertyMap[PropertyID.Pan] = 11;
			_PropertyMap[PropertyID.Tilt] = 12;
			_PropertyMap[PropertyID.Roll] = 13;
			_PropertyMap[PropertyID.Zoom] = 14;
			_PropertyMap[PropertyID.Exposure] = 15;
			_PropertyMap[PropertyID.Iris] = 16;
			_PropertyMap[PropertyID.Focus] = 17;
			_PropertyMap[PropertyID.Useless_CameraControl] = 19;

            //property
			_PropertyMap[PropertyID.Volume] = 20;
			_PropertyMap[PropertyID.CaptureWindow] = 21;
			_PropertyMap[PropertyID.Resolution] = 23;
			_PropertyMap[PropertyID.FrameRate] = 24;
			_PropertyMap[PropertyID.Bitrate] = 25;
			_PropertyMap[PropertyID.MouseClickEnable] = 26;
			_PropertyMap[PropertyID.CaptureRect] = 27;
			_PropertyMap[PropertyID.Latency] = 28;
			_PropertyMap[PropertyID.Codec] = 29;
			_PropertyMap[PropertyID.PixelFormat] = 30;
		}

		/// <summary>
		/// Returns null for a null ID or for an ID not in _cameras; otherwise it converts the
		/// stored IntPtr back to a Camera pointer.
		/// </summary>
		unsafe Camera* _GetCamera(string deviceID)
		{
			if (deviceID == null)
				return null;

			Camera* camera = null;
			if (_cameras.ContainsKey(deviceID))
			{
				camera = (Camera*)_cameras[deviceID].ToPointer();
			}
			return camera;
		}

		/// <summary>
		/// Same lookup as _GetCamera but over _microphones, returning null when the ID is not
		/// present.
		/// </summary>
		unsafe Microphone* _GetMicrophone(string deviceID)
		{
			Microphone* microphone = null;
			if (_microphones.ContainsKey(deviceID))
			{
				microphone = (Microphone*)_microphones[deviceID].ToPointer();
			}
			return microphone;
		}

		/// <summary>
		/// Example: with no entry for "Record" the call returns "Record" unchanged.
		/// </summary>
		string GetMultiLanguage(string en)
		{
			if (_multiLanguage.ContainsKey(en))
			{
				return _multiLanguage[en];
			}
			return en;
		}

		/// <summary>
		/// Stores the start type on the shared instance; GetAppStartType returns whatever value was
		/// last stored.
		/// </summary>
		public static void SetAppStartType(StartType type)
		{
			_instance.m_StartType = type;
		}

		public static StartType GetAppStartType()
		{
			return _instance.m_StartType;
		}

		void DisposeManaged()
		{
			_StopAllRunning();
		}

		/// <summary>
		/// When disposing is true, managed cleanup stops every running device; when it is false
		/// nothing is done.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				DisposeManaged();
			}
		}

		/// <summary>
		/// Calls Dispose(true), then suppresses finalization so the object is not finalized again.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#region Operate Device

		public static IList<DeviceInfo> EnumerateDeviced(DeviceType type)
		{
			return _instance._EnumerateDeviced(type);
		}

		/// <summary>
		/// The first translation added for a key wins; later calls with the same English text are
		/// ignored rather than throwing.
		/// </summary>
		public static void AddMultiLanguage(string en, string other)
		{
			if(!_instance._multiLanguage.ContainsKey(en))
			{
				_instance._multiLanguage.Add(en, other);
			}
		}

		/// <summary>
		/// This overload returns 0 only when the inner connect succeeds and the camera is
		/// registered; see _Connect at the end.
		/// </summary>
		public static int Connect(string deviceID, IntPtr mainHwnd, IntPtr subHwnd, [MarshalAs(UnmanagedType.U1)] bool bBlock)
		{
			return _instance._Connect(deviceID, mainHwnd, subHwnd, bBlock);
		}

		public static int Connect(string deviceID, IntPtr mainHwnd, IntPtr subHwnd)
		{
			return _instance._Connect(deviceID, mainHwnd, subHwnd);
		}

        public static int Connect(string deviceID)
        {
            return _instance._Connect(deviceID);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CreateCamera(string deviceID, CameraSetupInfo info)
        {
            return _instance._CreateCamera(deviceID, info);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CreateCamera(string deviceID)
        {
            // Uses a default-constructed CameraSetupInfo.
            return _instance._CreateCamera(deviceID, new CameraSetupInfo());
        }

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsCameraCreated(String deviceID)
		{
			return _instance._IsCameraCreated(deviceID);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool Preview(String deviceID)
		{
			return _instance._Preview(deviceID);
		}

		public static void Pause(String deviceID, [MarshalAs(UnmanagedType.U1)] bool pause)
		{
			_instance._Pause(deviceID, pause);
		}

		public static void Select(String deviceID)
		{
			_instance._Select(deviceID);
		}

		public static void Delete(String deviceID, UInt64 dTime, IntPtr hwnd)
		{
			_instance._Delete(deviceID, dTime, hwnd);
		}

		public static void Remove(DeviceType type, String deviceID)
		{
			_instance._Remove(type, deviceID);
		}

        /// <summary>
        /// VIDEO IDs go to _removedCameras; every other DeviceType is treated as a microphone.
        /// </summary>
        internal void _Remove(DeviceType type, String deviceID)
        {
            if (type == DeviceType.VIDEO)
            {
                _removedCameras.Add(deviceID);
            }
            else
            {
                _removedMicrophones.Add(deviceID);
            }
        }

		public static IEnumerable<String> StopAllRecord(UInt64 dTime)
		{
			return _instance._StopAllRecord(dTime);
		}

        /// <summary>
        /// Releases every recorder, whether stopped or not, and only then clears the map, so the
        /// dictionary is not modified while it is being enumerated.
        /// </summary>
        internal unsafe void _Wait()
        {
            foreach (KeyValuePair<string, IntPtr> kv in _recorders)
            {
                RecordManager* pRecorderManager = (RecordManager*)kv.Value.ToPointer();
                Recorder.RecordManager.Release(pRecorderManager);
            }
            _recorders.Clear();
        }

        #endregion

        #region Device Property

        public static int GetVolume()
        {
            return _instance._GetVolume();
        }

        internal int _GetVolume()
        {
            return m_nVolume;
        }

        public static int GetVolume(string deviceID)
        {
            return _instance._GetVolume(deviceID);
        }

        public static AudioLevel GetAudioLevel(String audioID, uint time)
		{
			return _instance._GetAudioLevel(audioID, time);
		}

		public static string GetFileExtentsion(string deviceID)
		{
			return _instance._GetFileExtentsion(deviceID);
		}

        public static void SetVolume(int nDB)
        {
            _instance._SetVolume(nDB);
        }

        /// <summary>
        /// Stores the level first, so GetVolume reflects it even when neither player exists; each
        /// non-null player then gets the same value.
        /// </summary>
        internal unsafe void _SetVolume(int nDB)
        {
            m_nVolume = nDB;
            if (m_pPlayerInstance != null)
            {
                MCEmediaKernel.MCEplayer.MCEPlayerSetVolume(m_pPlayerInstance, nDB);
            }

            if (m_pPreviewPlayer != null)
            {
                MCEmediaKernel.MCEplayer.MCEPlayerSetVolume(m_pPreviewPlayer, nDB);
            }
        }

        #endregion

        #region Operate Recorder
		/// <summary>
		/// When videoID has a recorder, that recorder is only stopped and stays in _recorders; only
		/// a recorder found under audioID is stopped, removed and released. Example: the single-ID
		/// overload passes one ID as both arguments, so a recorder under that ID always takes the
		/// first branch and is kept.
		/// </summary>
		internal unsafe void _StopRecord(String videoID, String audioID, UInt64 dTime)
		{
			if (_recorders.ContainsKey(videoID))
			{
				IntPtr iRecorderPtr = _recorders[videoID];
				RecordManager* recordManager = (RecordManager*)iRecorderPtr.ToPointer();
				Recorder.RecordManager.Stop(recordManager, dTime);
			}
			else if (_recorders.ContainsKey(audioID))
			{
				IntPtr iRecorderPtr = _recorders[audioID];
				RecordManager* recordManager = (RecordManager*)iRecorderPtr.ToPointer();
				Recorder.RecordManager.Stop(recordManager, dTime);

				// Removing the entry before Release keeps _recorders from holding a pointer to a
				// released recorder.
				_recorders.Remove(audioID);

				Recorder.RecordManager.Release(recordManager);
			}
		}

		internal void _StopRecord(String deviceID, UInt64 dTime)
		{
			_StopRecord(deviceID, deviceID, dTime);
		}

		public static void StopRecord(String videoID, String audioID, UInt64 dTime)
		{
			_instance._StopRecord(videoID, audioID, dTime);
		}

		public static void StopRecord(string deviceID, UInt64 dTime)
		{
            _instance._StopRecord(deviceID, dTime);
		}

		/// <summary>
		/// Unknown IDs are ignored; bPause selects pausing or resuming at time uTime.
		/// </summary>
		internal unsafe void _PauseRecord(String deviceID, UInt64 uTime, [MarshalAs(UnmanagedType.U1)] bool bPause)
		{
			if (_recorders.ContainsKey(deviceID))
			{
				IntPtr iRecorderPtr = _recorders[deviceID];
				RecordManager* recordManager = (RecordManager*)iRecorderPtr.ToPointer();
				Recorder.RecordManager.Pause(recordManager, uTime, bPause);
			}
		}

        [return: MarshalAs(UnmanagedType.U1)]
        internal unsafe bool _IsDVCamcorder(IMoniker* moniker, String friendlyName)
        {
            bool bRet = false;

            friendlyName.Contains(" DV");
            UInt64 uDeviceId = _GetExtDeviceId(moniker);
            if (uDeviceId != 0 && (uDeviceId & 0xFFFFFFFF) != 0x088D3000)
            {
                bRet = true;
            }
            return bRet;
        }

		/// <summary>
		/// DV camcorders take a separate record path that does not use audioID; every other device
		/// records with both the video and audio IDs.
		/// </summary>
		public static void StartRecord(string videoID, string audioID, UInt64 dTime, string fileName, int encoderType)
		{
			if (_instance._IsDVCamcorder(videoID))
            {
                _instance._StartDVCamcorderRecord(videoID, dTime, fileName, encoderType);
            }
            else
            {
                _instance._StartRecord(videoID, audioID, dTime, fileName, encoderType);
            }
		}

		public static void PauseRecord(string deviceID, UInt64 uTime, [MarshalAs(UnmanagedType.U1)] bool bPause)
		{
			_instance._PauseRecord(deviceID, uTime, bPause);
		}

		public static void StopAllRunning()
		{
			_instance._StopAllRunning();
		}

        public static Dictionary<string, Dictionary<string, IList<int>>> EnumerateResolution(string deviceID)
		{
			return _instance._EnumerateResolution(deviceID);
		}

		public static MonitorInfo[] EnumerateMoniter()
		{
			return _instance._EnumerateMoniter();
		}

		public static void SetVideoStoreFolder(string folder)
		{
			_instance._videoStoreFolder = folder;
		}
        public static void SetAudioStoreFolder(string folder)
        {
            _instance._audioStoreFolder = folder;
        }
		/// <summary>
		/// bAuto is passed through unchanged; the shorter overload passes false.
		/// </summary>
		public static void SetProperty(string deviceID, PropertyID key, object value, [MarshalAs(UnmanagedType.U1)] bool bAuto)
		{
		     _instance._SetProperty(deviceID, key, value, bAuto);
		}

		public static void SetProperty(string deviceID, PropertyID key, object value)
		{
			_instance._SetProperty(deviceID, key, value, false);
		}

		public static void GetProperty(string deviceID, PropertyID key, ref object value)
		{
			_instance._GetProperty(deviceID, key, ref value);
		}

		public static string GetVideoStoreFolder()
		{
			return _instance._videoStoreFolder;
		}
        public static string GetAudioStoreFolder()
        {
            return _instance._audioStoreFolder;
        }

		public static FrameData GetFrameData(String deviceID, IntPtr hwnd)
		{
			return _instance._GetFrameData(deviceID, hwnd);
		}

		public static void GetResolution(string deviceID, ref int width, ref int height)
		{
			_instance._GetResolution(deviceID, ref width, ref height);
		}

		public static void SetResolution(string deviceID, int width, int height)
		{
			_instance._SetResolution(deviceID, width, height);
		}
		
		#endregion

        #region callback
        /// <summary>
        /// Raised from engine callbacks; the null check avoids a NullReferenceException when no
        /// handler is attached.
        /// </summary>
        public static void OnErrorOccured(int A_0)
        {
            if (ErrorOccuredEvent != null)
                ErrorOccuredEvent(A_0);
        }
        private delegate void OnErrorOccuredDelegate(int A_0);

        public static void OnAudioEndPointChanged(int A_0)
        {
            if (null != AudioEndPointChangeEvent)
            {
                AudioEndPointChangeEvent(A_0);
            }
        }
        private delegate void OnAudioEndPointChangeDelegate(int A_0);

        public static void OnOcrFinished(OcrInfo A_0)
        {
            if (null != OcrFinishedEvent)
            {
                OcrFinishedEvent(A_0);
            }
        }
        private delegate void OnOcrFinishedDelegate(OcrInfo A_0);

        #endregion callback

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsUseCompressedStream(string deviceID)
        {
            return _instance._IsUseCompressedStream(deviceID);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsCameraRunning(string deviceID)
        {
            return _instance._IsCameraRunning(deviceID);
        }

        public static void Run(string deviceID)
        {
            _instance._Run(deviceID);
        }

        public static void Stop(string deviceID)
        {
            _instance._Stop(deviceID);
        }

        public static void DoOcrDetect(string deviceID, [MarshalAs(UnmanagedType.U1)] bool getOcrOnlyOne)
        {
            _instance._DoOcrDetect(deviceID, getOcrOnlyOne);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsUseAvcStream(string deviceId)
        {
            return _instance._IsUseAvcStream(deviceId);
        }

        /// <summary>
        /// When push the Stop button, Invoke Api GetFilePath to Return the last video output path.
        /// </summary>
        /// <param name="deviceID">device id, video or audio</param>
        public static string GetFilePath(string deviceID)
        {
            return _instance._GetFilePath(deviceID);
        }

        public static int GetNativeCodecs(string deviceID)
        {
            return _instance._GetNativeCodecs(deviceID);
        }

        /// <summary>
        /// Determines whether a camera is DV/Normal ,support now
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsNormalCamera(string deviceID)
        {
            return _instance._IsNormalCamera(deviceID);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsDVCamcorder(string deviceID)
        {
            return _instance._IsDVCamcorder(deviceID);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool QuerySupport(String deviceID, int width, int height)
        {
            return _instance._QuerySupport(deviceID, width, height);
        }

        public static void SetLatency(string deviceID, int videoLatency, int audioLatency)
        {
            _instance._SetLatency(deviceID, videoLatency, audioLatency);
        }

        #region PLANTO player

        /// <summary>
        /// Targets the preview player when bIsPreview is true and the main player otherwise; every
        /// player method below makes the same choice.
        /// </summary>
        internal unsafe void _PausePlayer([MarshalAs(UnmanagedType.U1)] bool bIsPreview, [MarshalAs(UnmanagedType.U1)] bool bMute)
        {
            if (bIsPreview)
            {
                MCEmediaKernel.MCEplayer.MCEPlayerPause(m_pPreviewPlayer, bMute);
            }
            else
            {
                MCEmediaKernel.MCEplayer.MCEPlayerPause(m_pPlayerInstance, bMute);
            }
        }

        /// <summary>
        /// pos is multiplied by 10,000,000 and truncated to an unsigned integer; for example, 2.5
        /// becomes 25,000,000.
        /// </summary>
        internal unsafe void _ResumePlayer([MarshalAs(UnmanagedType.U1)] bool bIsPreview, double pos, [MarshalAs(UnmanagedType.U1)] bool bMute)
        {
            if (bIsPreview)
            {
                MCEmediaKernel.MCEplayer.MCEPlayerResume(m_pPreviewPlayer, (UInt64)(pos * 10000000), bMute);
            }
            else
            {
                MCEmediaKernel.MCEplayer.MCEPlayerResume(m_pPlayerInstance, (UInt64)(pos * 10000000), bMute);
            }
        }

        internal unsafe void _StopPlayAudio([MarshalAs(UnmanagedType.U1)] bool bIsPreview)
        {
            if (bIsPreview)
            {
                MCEmediaKernel.MCEplayer.MCEPlayerStopAudio(m_pPreviewPlayer);
            }
            else
            {
                MCEmediaKernel.MCEplayer.MCEPlayerStopAudio(m_pPlayerInstance);
            }
        }

        internal unsafe void _StopPlay([MarshalAs(UnmanagedType.U1)] bool bIsPreview)
        {
            if (bIsPreview)
            {
                MCEmediaKernel.MCEplayer.MCEPlayerStop(m_pPreviewPlayer);
            }
            else
            {
                MCEmediaKernel.MCEplayer.MCEPlayerStop(m_pPlayerInstance);
            }
        }

        /// <summary>
        /// Asynchronous counterpart of _StopPlay for the same chosen player.
        /// </summary>
        internal unsafe void _StopPlayAsync([MarshalAs(UnmanagedType.U1)] bool bIsPreview)
        {
            if (bIsPreview)
            {
                MCEmediaKernel.MCEplayer.MCEPlayerStopAsync(m_pPreviewPlayer);
            }
            else
            {
                MCEmediaKernel.MCEplayer.MCEPlayerStopAsync(m_pPlayerInstance);
            }
        }

        /// <summary>
        /// Uses the same scaling as _ResumePlayer: a pos of 0.75 is sent as 7,500,000.
        /// </summary>
        internal unsafe void _Seek(double pos, [MarshalAs(UnmanagedType.U1)] bool bIsPreview)
        {
            if (bIsPreview)
            {
                MCEmediaKernel.MCEplayer.MCEPlayerSeek(m_pPreviewPlayer, (UInt64)(pos * 10000000));
            }
            else
            {
                MCEmediaKernel.MCEplayer.MCEPlayerSeek(m_pPlayerInstance, (UInt64)(pos * 10000000));
            }
        }

        public static void UpdateAudioClips(List<ulong> clipIds)
        {
            _instance._UpdateAudioClips(clipIds);
        }

        #endregion PLANTO

        #region Planto player

        /// <summary>
        /// Passes the tracks, the enabled clip IDs and the start and stop positions through
        /// unchanged.
        /// </summary>
        public static void StartPlay(List<MccTrack> tracks, List<UInt64> enableClips, double dStartPos, double dStopPos, [MarshalAs(UnmanagedType.U1)] bool bIsPreview)
        {
            _instance._StartPlay(tracks, enableClips, dStartPos, dStopPos, bIsPreview);
        }

        public static void PausePlayer([MarshalAs(UnmanagedType.U1)] bool bIsPreview, [MarshalAs(UnmanagedType.U1)] bool bMute)
        {
            _instance._PausePlayer(bIsPreview, bMute);
        }

        public static void PausePlayer([MarshalAs(UnmanagedType.U1)] bool bIsPreview)
        {
            _instance._PausePlayer(bIsPreview, false);
        }

        public static void ResumePlayer([MarshalAs(UnmanagedType.U1)] bool bIsPreview, double pos, [MarshalAs(UnmanagedType.U1)] bool bMute)
        {
            _instance._ResumePlayer(bIsPreview, pos, bMute);
        }

        public static void ResumePlayer([MarshalAs(UnmanagedType.U1)] bool bIsPreview, double pos)
        {
            _instance._ResumePlayer(bIsPreview, pos, false);
        }

        public static void StopPlayAudio([MarshalAs(UnmanagedType.U1)] bool bIsPreview)
        {
            _instance._StopPlayAudio(bIsPreview);
        }

        public static void StopPlay([MarshalAs(UnmanagedType.U1)] bool bIsPreview)
        {
            _instance._StopPlay(bIsPreview);
        }

        public static void StopPlayAsync([MarshalAs(UnmanagedType.U1)] bool bIsPreview)
        {
            _instance._StopPlayAsync(bIsPreview);
        }
        
        /// <summary>
        /// SeekBegin prepares seeking for the given tracks, Seek moves the chosen player, and
        /// SeekEnd stops that player.
        /// </summary>
        public static void SeekBegin([MarshalAs(UnmanagedType.U1)] bool bIsPreview, [MarshalAs(UnmanagedType.U1)] bool bSeekOnce, List<MccTrack> tracks)
        {
            _instance._SeekBegin(bIsPreview, bSeekOnce, tracks);
        }

        public static void Seek(double pos, [MarshalAs(UnmanagedType.U1)] bool bIsPreview)
        {
            _instance._Seek(pos, bIsPreview);
        }

        /// <summary>
        /// Ending a seek stops the chosen player through _StopPlay.
        /// </summary>
        public static void SeekEnd([MarshalAs(UnmanagedType.U1)] bool bIsPreview)
        {
            _instance._StopPlay(bIsPreview);
        }

        #endregion Planto

        #region Export
        
        /// <summary>
        /// Every loaded decoder is removed before an export starts; both overloads do this.
        /// </summary>
        public static int StartExport(List<MccTrack> videoDoc, ExportInfo exportInfo)
        {
            ReleaseAllDecoders();
			return _instance._StartExport(videoDoc, exportInfo);
		}
		
		public static int StartExport(List<MccTrack> videoDoc, List<MccTrack> audioDoc, ExportInfo exportInfo)
		{
			ReleaseAllDecoders();
			return _instance._StartExport(videoDoc, audioDoc, exportInfo);
		}

		public static void CancelExport()
		{
			_instance._CancelExport();
		}

		/// <summary>
		/// Stops the main exporter and then the keystroke exporter if each exists; each null check
		/// and StopExport call happen while that exporter's lock is held.
		/// </summary>
		internal unsafe void _CancelExport()
		{
            lock (m_pExporterLock)
            {
                if (m_pExporter != null)
                    MCEExporter.StopExport(m_pExporter);
            }

            lock (m_pExporterLockForKeystroke)
            {
                if (m_pExporterForKeystroke != null)
                    MCEExporter.StopExport(m_pExporterForKeystroke);
            }
		}
        #endregion Export

		/// <summary>
		/// Reads the frame rate from the stored project setting; StartMCEBridge passes it to the
		/// bridge.
		/// </summary>
		public static double GetTimelineFrameRate()
		{
		    return _instance.m_Proj.frameRate;
		}

		public static void SetAudioThumbnailImagePath(string path)
		{
			_instance._audioThumbnailImagePath = path;
		}

		public static void SetProjectSetting(ProjectSetting setting)
		{
			_instance.m_Proj = setting;
		}

		public static ProjectSetting GetProjectSetting()
		{
			return _instance.m_Proj;
		}

		public static void ReleaseAllDecoders()
		{
			MCEDecoder.RemoveAllDecoders();
		}

		/// <summary>
		/// Asks the GetDocumentEvent handler for the timeline at nPos and writes it into pDoc;
		/// nothing happens without a handler.
		/// </summary>
		public static unsafe void RefreshMCEDocument([MarshalAs(UnmanagedType.U1)] bool bIsPreview, UInt64 nPos, IMCEDocument* pDoc)
		{
			if(GetDocumentEvent != null)
			{
				CaptureManager._instance._UpdateMCEDocument(GetDocumentEvent(bIsPreview, nPos), pDoc, true, null);
			}
		}
        /// <summary>
        /// The audio handler is called with false regardless of bIsPreview, and nPos is not used.
        /// </summary>
        public static unsafe void RefreshMCEAudioDocument([MarshalAs(UnmanagedType.U1)] bool bIsPreview, UInt64 nPos, IMCEDocument* pDoc)
        {
            if (GetAudioDocumentEvent != null)
            {
                CaptureManager._instance._UpdateMCEAudioDocument(GetAudioDocumentEvent(false), pDoc,true);
            }
        }
        
		#region Delivery

		/// <summary>
		/// Returns the handler's result, or false when no handler is set, so callers cannot tell a
		/// missing handler from a rejected delivery.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool Deliver(Dictionary<ulong, FrameData> bitmaps, [MarshalAs(UnmanagedType.U1)] bool bIsEndOfStream, [MarshalAs(UnmanagedType.U1)] bool bIsPreview, [MarshalAs(UnmanagedType.U1)] bool bIsSeek)
		{
			if(DeliverEvent != null)
			{
				return DeliverEvent(bitmaps, bIsEndOfStream, bIsPreview, bIsSeek);
			}
			return false;
		}

		#endregion

		#region Screen > Multimedia > Media Capture Engine UI API

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool ConnectService()
        {
            return MoniterUtil._ConnectService();
        }

		[return: MarshalAs(UnmanagedType.U1)]
		public static unsafe bool MoveWindowToPancel(IntPtr hwnd)
		{
			// The window handle is cast from IntPtr to a native HWND pointer before the call.
			return MoniterUtil._SendWindowToUiOverlay((HWND__*)hwnd.ToPointer());
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static unsafe bool PinAPPToLauncher(IntPtr hwnd)
		{
			return MoniterUtil._PinAPPToLauncher((HWND__*)hwnd.ToPointer());
		}

		#endregion

		#region MCE Bridge
		public static unsafe void StartMCEBridge()
		{
			// Creates a 1920x1080 bridge at the timeline frame rate and a 640x360 black sample
			// buffer.
			CaptureManager._instance.m_pBridgeInst = MCEPreview.CreateBridge(1920, 1080, GetTimelineFrameRate());
			CaptureManager._instance.m_pSample = _CreateBlackBitmap((uint)640, (uint)360);
		}

		/// <summary>
		/// A null frame is skipped; otherwise its buffer is sent to the current bridge handle.
		/// </summary>
		public static unsafe void AddFrameDataToMCEBridge(FrameData Frame)
		{
			if (null != Frame)
			{
				MCEPreview.SendSampleBuffer(CaptureManager._instance.m_pBridgeInst, Frame.buffer);
			}
		}


        /// <summary>
        /// The field is reset to null after stopping, so a second call skips StopBridge.
        /// </summary>
        public static unsafe void StopMCEBridge()
        {
            void* pBridgeInst = CaptureManager._instance.m_pBridgeInst;
            if(pBridgeInst != null)
               MCEPreview.StopBridge(pBridgeInst);
            
            CaptureManager._instance.m_pBridgeInst = null;
        }

        #endregion MCE Bridge

        [return: MarshalAs(UnmanagedType.U1)]
        internal bool _IsCameraCreated(string deviceID)
        {
            return _cameras.ContainsKey(deviceID);
        }

        /// <summary>
        /// Connects through the three-argument overload, and a non-negative result counts only if
        /// the camera is then in _cameras; when bBlock is false the camera is also selected.
        /// Example: an inner result of 0 with the camera present and bBlock false selects it and
        /// returns 0, while a negative inner result returns -1.
        /// </summary>
        internal int _Connect(string deviceID, IntPtr mainHwnd, IntPtr subHwnd, [MarshalAs(UnmanagedType.U1)] bool bBlock)
        {
            if (_Connect(deviceID, mainHwnd, subHwnd) >= 0)
            {
                if (_cameras.ContainsKey(deviceID))
                {
                    if (!bBlock)
                        _Select(deviceID);
                    
                    return 0;
                }
            }
            return -1;
        }
    }
}
