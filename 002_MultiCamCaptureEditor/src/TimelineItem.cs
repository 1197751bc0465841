/*
 * Base item for anything placed along a timeline track. It stores a time and the owning track
 * control, and converts that time into a horizontal pixel offset within the track.
 */
using System.ComponentModel;
using MultiCamCaptureEditor.Controls.Ruler;

namespace MultiCamCaptureEditor
{
    public class TimelineItem : INotifyPropertyChanged
    {
        #region Fields
        private double _timelinePos = 0;
        private TimelineTrackControl _control = null;
        #endregion

        #region INotifyPropertyChanged Implements
        /// <summary>
        /// PropertyChanged Tell user control or caller that the property is changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Should invoke when someone write the property
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region Public Proprty
        public double TimelinePos
        {
            get { return _timelinePos; }
            set
            {
                // Neither this setter nor the Control setter raises PropertyChanged.
                _timelinePos = value;
            }
        }

        public double Left
        {
            // Computed on every read as (TimelinePos - VisibleStartTime) * ActualWidth /
            // VisibleTimespan; position 15, start 10, width 800 and span 20 give 200. With no
            // control, or a zero span, the result is 0.
            get { return Control == null || Control.VisibleTimespan == 0 ? 0 : ((TimelinePos - Control.VisibleStartTime) * Control.ActualWidth / Control.VisibleTimespan); }
        }

        public TimelineTrackControl Control
        {
            get { return _control; }
            set
            {
                _control = value;
            }
        }

        #endregion

        public TimelineItem()
        { }

    }
}
