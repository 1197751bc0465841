/*
 * Chooses a recording-tree row template from a TrackModel's TrackType. The MultiCam track gets the
 * first template, and PIP, Title and Keystroke tracks share the other template. Media tracks
 * (Video, Audio, ScreenCapture, Camera, Picture, Microphone) get the empty one. Each selection
 * attaches a self-removing handler, so a TrackType change re-runs selection on the
 * ContentPresenter.
 */
using System.Windows;
using System.Windows.Controls;
using MultiCamCaptureEditor.Model;
using System.ComponentModel;

namespace MultiCamCaptureEditor
{
    public class RecordingTreeViewTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The item must be a TrackModel; any other item gets the base selection.
            TrackModel model = item as TrackModel;
            if (model == null)
            {
                return base.SelectTemplate(item, container);
            }
            // The handler is one-shot: it detaches on the first TrackType change, and the
            // re-selection it triggers attaches a fresh one.
            PropertyChangedEventHandler handler = null;
            handler = delegate (object s, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "TrackType")
                {
                    model.PropertyChanged -= handler;
                    // The cast assumes a ContentPresenter container; any other container throws
                    // InvalidCastException on a TrackType change.
                    ContentPresenter p = (ContentPresenter)container;
                    // The selector is set to null first, because assigning the same selector again
                    // is no change and would not trigger re-selection.
                    p.ContentTemplateSelector = null;
                    p.ContentTemplateSelector = this;
                }
            };
            model.PropertyChanged += handler;

            if (model.TrackType == Track.TrackType.MultiCam)
            {
                return TrackTreeFristTemplate;
            }
            else if (model.TrackType == Track.TrackType.PIP)
            {
                return TrackTreeOtherTemplate;
            }
            else if (model.TrackType == Track.TrackType.Title)
            {
                return TrackTreeOtherTemplate;
            }
            else if (model.TrackType == Track.TrackType.Keystroke)
            {
                return TrackTreeOtherTemplate;
            }
            else if (model.TrackType == Track.TrackType.Video)
            {
                return TrackTreeEmptyTemplate;
            }
            else if (model.TrackType == Track.TrackType.Audio)
            {
                return TrackTreeEmptyTemplate;
            }
            else if (model.TrackType == Track.TrackType.ScreenCapture)
            {
                return TrackTreeEmptyTemplate;
            }
            else if (model.TrackType == Track.TrackType.Camera)
            {
                return TrackTreeEmptyTemplate;
            }
            else if (model.TrackType == Track.TrackType.Picture)
            {
                return TrackTreeEmptyTemplate;
            }
            else if (model.TrackType == Track.TrackType.Microphone)
            {
                return TrackTreeEmptyTemplate;
            }

            // Any TrackType not listed above also gets the empty template.
            return TrackTreeEmptyTemplate;
        }

        /// <summary>
        /// The template properties are set from outside; a null one is returned as-is for the types
        /// that map to it.
        /// </summary>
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
