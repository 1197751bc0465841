/*
 * Picks the DataTemplate for a timeline track head from its TrackHeadModel's TrackType, using one
 * settable template property per type. While it selects, it also sets the model's BorderMargin, so
 * that only the track the shared TimelineControl reports as first has no top offset. Each call
 * subscribes a one-shot PropertyChanged handler. A later TrackType change therefore makes the
 * hosting ContentPresenter run selection again and pick up the matching template.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MultiCamCaptureEditor.Model;

namespace MultiCamCaptureEditor
{
    public class HeadTrackTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The item must be a TrackHeadModel. Any other item gives null here, and the
            // base selection is used instead.
            TrackHeadModel model = item as TrackHeadModel;
            if (model == null)
            {
                return base.SelectTemplate(item, container);
            }
            // The handler is declared before it is assigned so the delegate can refer to itself
            // and unsubscribe.
            PropertyChangedEventHandler handler = null;
            handler = delegate (object s, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "TrackType")
                {
                    // The handler removes itself first, so one selection triggers at most one
                    // re-selection; the next SelectTemplate call attaches a fresh handler.
                    model.PropertyChanged -= handler;
                    // The cast assumes the container is a ContentPresenter; any other container
                    // throws InvalidCastException when TrackType changes.
                    ContentPresenter p = (ContentPresenter)container;
                    // Clearing and then reassigning is needed because setting the property to the
                    // same selector is no change and would not re-run selection.
                    p.ContentTemplateSelector = null;
                    p.ContentTemplateSelector = this;
                }
            };
            model.PropertyChanged += handler;

            // The first track gets a zero margin. Every other track head gets a top of -2 in
            // Thickness(left, top, right, bottom), which shifts it up by 2 units.
            if (model.TrackId == TimelineControl._timeLineControl.GetFirstTrackId())
            {
                model.BorderMargin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                model.BorderMargin = new Thickness(0, -2, 0, 0);
            }

            if (model.TrackType == Track.TrackType.MultiCam)
            {
                return TrackHeadMulticamTemplate;

            }
            else if (model.TrackType == Track.TrackType.PIP)
            {
                return TrackHeadPIPTemplate;
            }
            else if (model.TrackType == Track.TrackType.Title)
            {
                return TrackHeadTitleTemplate;
            }
            else if (model.TrackType == Track.TrackType.Video)
            {
                return TrackHeadVideoTemplate;
            }
            else if (model.TrackType == Track.TrackType.Audio)
            {
                return TrackHeadAudioTemplate;
            }
            else if (model.TrackType == Track.TrackType.ScreenCapture)
            {
                return TrackHeadCaptureTemplate;
            }
            else if (model.TrackType == Track.TrackType.Camera)
            {
                return TrackHeadCameraTemplate;
            }
            else if (model.TrackType == Track.TrackType.Picture)
            {
                return TrackHeadImageTemplate;
            }
            else if (model.TrackType == Track.TrackType.Microphone)
            {
                return TrackHeadMicrophoneTemplate;
            }
            else if (model.TrackType == Track.TrackType.Keystroke)
            {
                return TrackHeadKeystrokeTemplate;
            }

            // Any TrackType not matched above falls back to the MultiCam template.
            return TrackHeadMulticamTemplate;
        }

        /// <summary>
        /// The template properties are set from outside; a null one makes SelectTemplate return
        /// null for its track type.
        /// </summary>
        public DataTemplate TrackHeadMulticamTemplate
        {
            get;
            set;
        }

        public DataTemplate TrackHeadPIPTemplate
        {
            get;
            set;
        }

        public DataTemplate TrackHeadTitleTemplate
        {
            get;
            set;
        }

        public DataTemplate TrackHeadVideoTemplate
        {
            get;
            set;
        }

        public DataTemplate TrackHeadAudioTemplate
        {
            get;
            set;
        }

        public DataTemplate TrackHeadCaptureTemplate
        {
            get;
            set;
        }

        public DataTemplate TrackHeadCameraTemplate
        {
            get;
            set;
        }

        public DataTemplate TrackHeadImageTemplate
        {
            get;
            set;
        }

        public DataTemplate TrackHeadMicrophoneTemplate
        {
            get;
            set;
        }

        public DataTemplate TrackHeadKeystrokeTemplate
        {
            get;
            set;
        }
    }
}
