/*
 * Plain data holder for one clip entry: its clip type, source path, begin, mark-in and duration
 * kept as strings, a rotation value, and three unsigned ids for the clip, its source clip and its
 * audio sync group.
 */
namespace MultiCamCaptureEditor
{
    public class MCCEProjectClip
    {
        public Clip.ClipType clipType { get; set; }
        protected string _sourcePath;
        public string SourcePath
        {
            set { _sourcePath = value; }
            get { return _sourcePath; }
        }
        public string BeginTime { get; set; }
        public string MarkInTime { get; set; }
        public string Duration { get; set; }
        public int Rotate { get; set; }
        public ulong ClipId { get; set; }
        public ulong SourceClipId { get; set; }
        public ulong AudioSyncId { get; set; }
    }
}
