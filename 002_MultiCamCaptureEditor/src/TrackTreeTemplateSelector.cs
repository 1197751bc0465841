/*
 * Picks a DataTemplate for each clip in the track tree. It checks the clip's own type first
 * (color, empty, transition), then the type of its track, and the recording and waveform flags can
 * override some track templates. Each time it selects a template, it subscribes to the clip's
 * PropertyChanged event. A later change to the clip type or either flag then makes the presenter
 * ask for a template again.
 */
using System.Windows;
using System.Windows.Controls;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Provides the template used to display each item in the TreeView of clips.
    /// </summary>
    public class TrackTreeTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// None of these is given a value here, so the selector returns whatever has been assigned,
        /// null included.
        /// </summary>
        public DataTemplate TrackTreeMulticamTemplate { get; set; }
        public DataTemplate TrackTreePIPTemplate { get; set; }
        public DataTemplate TrackTreeTitleTemplate { get; set; }
        public DataTemplate TrackTreeVideoTemplate { get; set; }
        public DataTemplate TrackTreeAudioTemplate { get; set; }
        public DataTemplate TrackTreeCaptureTemplate { get; set; }
        public DataTemplate TrackTreeCameraTemplate { get; set; }
        public DataTemplate TrackTreeEmptyTemplate { get; set; }
        public DataTemplate TrackTreeImageTemplate { get; set; }
        public DataTemplate TrackTreeColorTemplate { get; set; }
        public DataTemplate TrackTreeTranTemplate { get; set; }
        public DataTemplate TrackTreeMicrophoneTemplate { get; set; }
        public DataTemplate TrackTreeRecordingCameraTemplate { get; set; }
        public DataTemplate TrackTreeWaveFormTemplate { get; set; }
        public DataTemplate TrackTreeKeystrokeTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            // Items that are not a ClipModel go to the base selector, which returns null.
            ClipModel m = item as ClipModel;
            if (m == null)
            {
                return base.SelectTemplate(item, container);
            }

            // This local handler captures m, container and this. When a watched property changes,
            // it detaches itself. It then sets the selector to null and back, because assigning
            // the same selector again would not count as a change. The null step makes WPF call
            // SelectTemplate again, which attaches a fresh handler. The cast requires that the
            // container is a ContentPresenter.
            void handler(object o, System.ComponentModel.PropertyChangedEventArgs args)
            {
                if (args.PropertyName == "ClipType" ||
                    args.PropertyName == "IsRecording" ||
                    args.PropertyName == "IsWaveForm")
                {
                    m.PropertyChanged -= handler;
                    ContentPresenter cp = (ContentPresenter)container;
                    cp.ContentTemplateSelector = null;
                    cp.ContentTemplateSelector = this;
                }
            }

            // A handler is attached on every call. Each selection leaves one handler on the clip
            // until a watched property changes.
            m.PropertyChanged += handler;

            // Clip type wins over track type, so a Color clip on a Video track gets the color
            // template.
            if ((item as ClipModel).ClipType == Clip.ClipType.Color)
            {
                return TrackTreeColorTemplate;
            }
            else if ((item as ClipModel).ClipType == Clip.ClipType.Empty)
            {
                return TrackTreeEmptyTemplate;
            }
            else if ((item as ClipModel).ClipType == Clip.ClipType.Transition)
            {
                return TrackTreeTranTemplate;
            }

            // Example: a clip on a Camera track with IsRecording and IsWaveForm both true gets the
            // recording template, because IsRecording is tested first.
            switch ((item as ClipModel).ClipTrack.Type)
            {

                case Track.TrackType.MultiCam:
                    return TrackTreeMulticamTemplate;
                case Track.TrackType.PIP:
                    return TrackTreePIPTemplate;
                case Track.TrackType.Title:
                    return TrackTreeTitleTemplate;
                case Track.TrackType.Video:
                    // Video and Audio tracks ignore IsRecording; only the waveform flag changes
                    // their template.
                    if (m.IsWaveForm)
                        return TrackTreeWaveFormTemplate;
                    else
                        return TrackTreeVideoTemplate;
                case Track.TrackType.Audio:
                    if (m.IsWaveForm)
                        return TrackTreeWaveFormTemplate;
                    else
                        return TrackTreeAudioTemplate;
                case Track.TrackType.ScreenCapture:
                    if (m.IsRecording)
                        return TrackTreeRecordingCameraTemplate;
                    else if (m.IsWaveForm)
                        return TrackTreeWaveFormTemplate;
                    else
                        return TrackTreeCaptureTemplate;
                case Track.TrackType.Camera:
                    if (m.IsRecording)
                        return TrackTreeRecordingCameraTemplate;
                    else if (m.IsWaveForm)
                        return TrackTreeWaveFormTemplate;
                    else
                        return TrackTreeCameraTemplate;
                case Track.TrackType.Picture:
                    return TrackTreeImageTemplate;
                case Track.TrackType.Microphone:
                    if (m.IsRecording)
                        return TrackTreeRecordingCameraTemplate;
                    else if (m.IsWaveForm)
                        return TrackTreeWaveFormTemplate;
                    else
                        return TrackTreeMicrophoneTemplate;
                case Track.TrackType.Keystroke:
                    return TrackTreeKeystrokeTemplate;
                // Any track type not listed here falls back to the video template.
                default:
                    return TrackTreeVideoTemplate;
            }
        }
    }
}
