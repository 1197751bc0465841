// Stand-in for the outside source-sync library. It does no audio analysis: audio sync leaves
// the begin times that the caller hands in as they are, and shooting-date sync orders each row's
// clips by when their files started and starts them at their distance from the earliest one.
using System;
using System.Collections.Generic;
using System.IO;

namespace MultiCamCaptureEditor.Helper
{
    public static class AudioSyncHelper
    {
        /// <summary>
        /// Each row is one track's clips. The rows may come back in a new order; each ClipInfo
        /// keeps its nId.
        /// </summary>
        public static void Sync(List<List<ClipInfo>> clipInfosList, SyncType syncType)
        {
            if (syncType != SyncType.SHOOTINGDATE)
            {
                return;
            }

            DateTime earliest = DateTime.MaxValue;
            foreach (List<ClipInfo> row in clipInfosList)
            {
                foreach (ClipInfo clipInfo in row)
                {
                    DateTime time = FileTime(clipInfo);
                    if (time < earliest)
                    {
                        earliest = time;
                    }
                }
            }

            foreach (List<ClipInfo> row in clipInfosList)
            {
                row.Sort((a, b) => FileTime(a).CompareTo(FileTime(b)));

                // A clip never starts before the one ahead of it on the same track ends.
                double trackEnd = 0;
                foreach (ClipInfo clipInfo in row)
                {
                    double begin = File.Exists(clipInfo.FileName) ? (FileTime(clipInfo) - earliest).TotalSeconds : 0;
                    clipInfo.dBeginTime = Math.Max(begin, trackEnd);
                    trackEnd = clipInfo.dBeginTime + clipInfo.dClipLen;
                }
            }
        }

        /// <summary>
        /// When the file started: its last write, when recording stopped, less the clip's length. A
        /// missing file sorts last and follows the clip ahead of it.
        /// </summary>
        private static DateTime FileTime(ClipInfo clipInfo)
        {
            return File.Exists(clipInfo.FileName) ? File.GetLastWriteTime(clipInfo.FileName).AddSeconds(-clipInfo.dClipLen) : DateTime.MaxValue;
        }
    }
}
