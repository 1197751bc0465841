/*
 * Plain holder with two public fields, a processing flag and a file path, and no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace MultiCamCaptureEditor
{
    public class ProgressBarDialogParam
    {
        public bool IsProcessing;
        public string FilePath;
    }
}
