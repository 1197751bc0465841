namespace MultiCamCaptureEditor
{
    /// <summary>
    /// One monitor as the screen settings dialog lists it. MonitorName is the text shown, and
    /// Rect is the monitor's area in screen pixels.
    /// </summary>
    public class MonitorSetting
    {
        public string MonitorName { get; set; }
        public string MonitorIdentifer { get; set; }
        public Capture.CaptureRect Rect { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
