namespace MultiCamCaptureEditor.Model
{
    /// <summary>
    /// How a title text moves in. The number is what the engine and the project file hold.
    /// </summary>
    public enum TitleAnimation
    {
        TITLEANIMATION_NONE = 0,
    }

    /// <summary>
    /// Where a title text is placed in the title view.
    /// </summary>
    public enum TitleTextPos
    {
        Center,
    }
}
