/*
 * Starts installing a store item through IPPAdapter.Install, returns false without calling it when
 * the id or key is null, and returns true only on IPP_RESULT_SUCCESS.
 */
using System;

using IPPCS;

namespace MultiCamCaptureEditor
{
    public static class DownloadLibraryItem
    {
        public static bool Download(String item_id, String downloadKey, String downloadPath, bool async)
        {
            if (null == item_id || null == downloadKey)
            {
                return false;
            }

            IPP_Result result = IPPAdapter.Install(item_id, downloadKey, downloadPath, null, async, null);

            return (result == IPP_Result.IPP_RESULT_SUCCESS);
        }
    }
}
