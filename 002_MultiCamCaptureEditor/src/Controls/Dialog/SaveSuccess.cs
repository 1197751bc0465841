namespace MultiCamCaptureEditor.Controls.Dialog
{
    /// <summary>
    /// The message window with an OK button (WarningDialog) under the name its callers use; Text is
    /// the message.
    /// </summary>
    public class SaveSuccess : WarningDialog
    {
        public SaveSuccess()
        {
            TitleType = TitleType.CloseButton;
            ButtonType = ButtonType.OKButton;
        }

        public string Text
        {
            get { return ContentString; }
            set { ContentString = value; }
        }
    }
}
