using System.Windows;

namespace MultiCamCaptureEditor.Controls.Dialog
{
    /// <summary>
    /// Shown while a long job runs; the caller hides it when the job is done.
    /// </summary>
    public partial class NomarlProgressBar : Window
    {
        public NomarlProgressBar()
        {
            InitializeComponent();
        }
    }
}
