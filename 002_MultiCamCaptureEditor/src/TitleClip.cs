using MultiCamCaptureEditor.Model;
using System.Collections.Generic;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// A title clip on the title track. It holds the clip's title texts in display order.
    /// </summary>
    public class TitleClip : Clip
    {
        private List<TitleText> _titleTexts = new List<TitleText>();

        public TitleClip()
        {
            Type = ClipType.Title;
        }

        /// <summary>
        /// The copy gets its own title texts, so editing one clip's texts leaves the other's alone.
        /// </summary>
        public TitleClip(TitleClip clip) : base(clip, false)
        {
            Type = ClipType.Title;
            foreach (TitleText titleText in clip._titleTexts)
            {
                _titleTexts.Add(new TitleText(titleText));
            }
        }

        /// <summary>
        /// Returns the clip's own list, not a copy.
        /// </summary>
        public List<TitleText> GetTitleTextList()
        {
            return _titleTexts;
        }

        public void SetTitleTextList(List<TitleText> titleTexts)
        {
            _titleTexts = new List<TitleText>(titleTexts);
        }

        /// <summary>
        /// Hands out the clip's own title text at the index. An index outside the list leaves
        /// titleText as it was.
        /// </summary>
        public void GetTitleText(ref TitleText titleText, int titleTextId)
        {
            if (titleTextId >= 0 && titleTextId < _titleTexts.Count)
            {
                titleText = _titleTexts[titleTextId];
            }
        }
    }
}
