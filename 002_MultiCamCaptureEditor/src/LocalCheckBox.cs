using System.Windows.Controls;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// The check box of a source tile and of a keystroke track head.
    /// </summary>
    public class LocalCheckBox : CheckBox
    {
    }
}
