using System.Collections.Generic;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// A clip on the keystroke track. It holds the keys typed while it was recorded.
    /// </summary>
    public class KeystrokeClip : Clip
    {
        private List<KeystrokeText> _keystrokeTexts = new List<KeystrokeText>();

        public KeystrokeClip()
        {
            Type = ClipType.Keystroke;
            MaxMarkOut = double.MaxValue;
        }

        public KeystrokeClip(KeystrokeClip clip) : base(clip, false)
        {
            Type = ClipType.Keystroke;
            MaxMarkOut = clip.MaxMarkOut;
            _keystrokeTexts = new List<KeystrokeText>(clip._keystrokeTexts);
        }

        /// <summary>
        /// The end of the recorded keystrokes: MarkOut may not be trimmed past it. It has no
        /// bound while the clip is still being recorded.
        /// </summary>
        public double MaxMarkOut { get; set; }

        /// <summary>
        /// Returns the clip's own list, not a copy.
        /// </summary>
        public List<KeystrokeText> GetKeystrokesList()
        {
            return _keystrokeTexts;
        }

        public void SetKeystrokeTextList(List<KeystrokeText> keystrokeTexts)
        {
            _keystrokeTexts = new List<KeystrokeText>(keystrokeTexts);
        }
    }

    /// <summary>
    /// One keystroke shown on the keystroke track, with the times it is shown from and to.
    /// </summary>
    public class KeystrokeText
    {
        public string Text { get; set; }
        public double StartTime { get; set; }
        public double EndTime { get; set; }
    }
}
