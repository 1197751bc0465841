using System.Windows;

namespace MultiCamCaptureEditor.Controls.Dialog
{
    /// <summary>
    /// A question with Yes and No. ShowDialog returns true for Yes and false for No or close.
    /// </summary>
    public partial class NomarlDialog : Window
    {
        public NomarlDialog()
        {
            InitializeComponent();
        }

        public string Text
        {
            get { return content.Text; }
            set { content.Text = value; }
        }

        public static bool ShowMessage(string contentStr, Window owner)
        {
            NomarlDialog dialog = new NomarlDialog();
            dialog.Text = contentStr;
            dialog.Owner = owner;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            return dialog.ShowDialog() == true;
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }

    /// <summary>
    /// The same Yes/No question under the name its callers use.
    /// </summary>
    public class YesOrNoDialog : NomarlDialog
    {
    }
}
