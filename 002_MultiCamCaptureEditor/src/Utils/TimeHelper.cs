using System;

namespace MultiCamCaptureEditor.Utils
{
    public static class TimeHelper
    {
        /// <summary>
        /// Writes a time in seconds snapped to the nearest whole frame, as project files write
        /// numbers (en-US). Example: 1.02 s at 1/29.97 s a frame is frame 31, written as
        /// "1.034367701034368".
        /// </summary>
        public static string DoubleToString(double time, double frameDuration)
        {
            return MCCEProjectHelper.Double2String(Math.Round(time / frameDuration) * frameDuration);
        }
    }

    /// <summary>
    /// Clip types of the VSP project XML; the names are written as they stand.
    /// </summary>
    public enum VSClipType
    {
        Video,
        Audio,
        Color,
    }

    public enum VSTrackType
    {
        Multicam,
        PIP,
        Audio,
    }
}
