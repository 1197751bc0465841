// Stand-in for the outside source-sync library: one clip handed to the sync.
namespace MultiCamCaptureEditor.Helper
{
    public class ClipInfo
    {
        public string FileName;
        public ulong nId;
        public SyncClipType Type;
        public double dClipLen;
        public double dMarkInTime;

        /// <summary>The clip's start on the timeline, in seconds, as the sync leaves it.</summary>
        public double dBeginTime;
    }
}
