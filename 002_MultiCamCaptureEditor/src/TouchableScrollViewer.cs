using System.Windows.Controls;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// A ScrollViewer that a finger can pan. Callers that want one direction set PanningMode
    /// themselves.
    /// </summary>
    public class TouchableScrollViewer : ScrollViewer
    {
        public TouchableScrollViewer()
        {
            PanningMode = PanningMode.Both;
        }
    }
}

namespace MultiCamCaptureEditor.Library
{
    /// <summary>
    /// The same scroll viewer under the name the Library XAML uses.
    /// </summary>
    public class TouchableScrollViewer : MultiCamCaptureEditor.TouchableScrollViewer
    {
    }
}
