using System.Windows.Controls;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// The panel of the library's source tiles. SourceItem treats its parent as a WrapPanel.
    /// </summary>
    public class LocalWrapPanel : WrapPanel
    {
    }
}
