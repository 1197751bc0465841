namespace MultiCamCaptureEditor.ViewModel
{
    /// <summary>
    /// One audio input in the Add Stream menu. Text is the menu header and IsAdded its check
    /// mark; Id and SerialString name the device that a click adds.
    /// </summary>
    public class MenuItemViewModel
    {
        public string Text { get; set; }
        public string Id { get; set; }
        public string SerialString { get; set; }
        public bool IsAdded { get; set; }
    }
}
