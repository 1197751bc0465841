/*
 * Chooses which add-file template a track row shows, based on the TrackModel's TrackType: video,
 * audio and picture tracks get their own templates, other known types and unknown values get
 * AddFileNotTemplate, and non-TrackModel items fall back to the base selector. Each selection also
 * hooks a one-shot PropertyChanged handler, so a later TrackType change makes the hosting
 * ContentPresenter run selection again.
 */
using System.Windows;
using System.Windows.Controls;

namespace MultiCamCaptureEditor
{
    public class AddFIleTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AddFileVideoTemplate { get; set; }
        public DataTemplate AddFileAudioTemplate { get; set; }
        public DataTemplate AddFileNotTemplate { get; set; }
        public DataTemplate AddFileImageTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            TrackModel model = item as TrackModel;
            if (model == null)
            {
                return base.SelectTemplate(item, container);
            }

            // Declared as null first so the lambda can refer to itself when it unsubscribes.
            System.ComponentModel.PropertyChangedEventHandler handler = null;
            handler = (o, args) =>
            {
                if (args.PropertyName == "TrackType")
                {
                    // Unsubscribing here, after the first TrackType change, keeps handlers from
                    // piling up, because the reselection below adds a new one.
                    model.PropertyChanged -= handler;

                    // The cast throws if the container is not a ContentPresenter.
                    ContentPresenter presenter = (ContentPresenter)container;

                    // Clearing the selector and then setting it back forces WPF to pick a template
                    // again. Setting the same instance on its own would not count as a change.
                    presenter.ContentTemplateSelector = null;
                    presenter.ContentTemplateSelector = this;
                }
            };

            model.PropertyChanged += handler;

            switch ((item as TrackModel).TrackType)
            {
                case Track.TrackType.MultiCam:
                    return AddFileNotTemplate;
                case Track.TrackType.PIP:
                    return AddFileNotTemplate;
                case Track.TrackType.Title:
                    return AddFileNotTemplate;
                case Track.TrackType.Video:
                    return AddFileVideoTemplate;
                case Track.TrackType.Audio:
                    return AddFileAudioTemplate;
                case Track.TrackType.ScreenCapture:
                    return AddFileNotTemplate;
                case Track.TrackType.Picture:
                    return AddFileImageTemplate;
                default:
                    return AddFileNotTemplate;
            }
        }
    }
}
