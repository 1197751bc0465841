namespace MultiCamCaptureEditor.PinnacleProjectHelper
{
    /// <summary>
    /// One cut of a recording: its file, where it starts and how long it lasts, in milliseconds.
    /// ClipIndex is the position of the clip it comes from in its track.
    /// </summary>
    internal class SelectedInfo
    {
        public string FilePath;
        public bool IsAudioDisabled;
        public ulong BeginTime;
        public ulong Duration;
        public int ClipIndex;
    }

    /// <summary>
    /// The single clip of a source track: its file and where it starts on the timeline.
    /// </summary>
    public class TrackClipSourceInfo
    {
        public string FullPath;
        public double ClipIn;
        public MultiCamCaptureEditor.Track.TrackType Type;
    }
}
