/*
 * Chooses a source-tree row template for a TrackModel, and position wins over type. The track
 * TimelineControl reports as first gets the first template. After that, MultiCam, PIP, Title and
 * Keystroke tracks get the empty template and media tracks get the other one, the reverse of the
 * recording tree's grouping. A one-shot PropertyChanged handler re-runs selection when TrackType
 * changes.
 */
using System.Windows;
using System.Windows.Controls;
using MultiCamCaptureEditor.Model;
using System.ComponentModel;

namespace MultiCamCaptureEditor
{
    public class SourceTreeViewTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The item must be a TrackModel; any other item gets the base selection.
            TrackModel model = item as TrackModel;
            if (model == null)
            {
                return base.SelectTemplate(item, container);
            }
            PropertyChangedEventHandler handler = null;
            handler = delegate (object s, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "TrackType")
                {
                    // The handler detaches itself, so one selection leads to at most one
                    // re-selection, and that re-selection attaches a fresh handler.
                    model.PropertyChanged -= handler;
                    ContentPresenter p = (ContentPresenter)container;
                    // The selector is cleared before it is reassigned, because setting the same
                    // selector again is no change and would not re-run selection.
                    p.ContentTemplateSelector = null;
                    p.ContentTemplateSelector = this;
                }
            };
            model.PropertyChanged += handler;

            // TrackType is read once, so the switch tests the value seen at selection time; a
            // later change is handled by the handler.
            Track.TrackType trackType = model.TrackType;

            // The static TimelineControl._timeLineControl must be set before any row is templated.
            // A change to TrackId alone does not re-run selection, since the handler watches only
            // TrackType.
            if (model.TrackId == TimelineControl._timeLineControl.GetFirstTrackId())
            {
                return TrackTreeFristTemplate;
            }
            else
            {
                switch(trackType)
                {
                    case Track.TrackType.MultiCam:
                        return TrackTreeEmptyTemplate;
                    case Track.TrackType.PIP:
                        return TrackTreeEmptyTemplate;
                    case Track.TrackType.Title:
                        return TrackTreeEmptyTemplate;
                    case Track.TrackType.Keystroke:
                        return TrackTreeEmptyTemplate;
                    case Track.TrackType.Video:
                        return TrackTreeOtherTemplate;
                    case Track.TrackType.Audio:
                        return TrackTreeOtherTemplate;
                    case Track.TrackType.ScreenCapture:
                        return TrackTreeOtherTemplate;
                    case Track.TrackType.Camera:
                        return TrackTreeOtherTemplate;
                    case Track.TrackType.Picture:
                        return TrackTreeOtherTemplate;
                    case Track.TrackType.Microphone:
                        return TrackTreeOtherTemplate;                    
                }

                // A TrackType with no case above falls through to the other template.
                return TrackTreeOtherTemplate;
            }
        }

        public DataTemplate TrackTreeFristTemplate
        {
            get;
            set;
        }

        public DataTemplate TrackTreeOtherTemplate
        {
            get;
            set;
        }

        public DataTemplate TrackTreeEmptyTemplate
        {
            get;
            set;
        }
    }
}
