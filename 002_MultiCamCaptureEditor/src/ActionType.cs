namespace MultiCamCaptureEditor
{
    /// <summary>
    /// The kind of an undo/redo item, given to BaseUndoRedoItem by each item class.
    /// </summary>
    public enum ActionType
    {
        FileAction,
        TrackAction,
        TimelineAction,
        AudioAction,
        PIPAction,
        TitleAction,
        ScreenCaptureAction,
        CameraAction,
        KeystrokeAction,
    }

    public enum AudioActionType
    {
        Volume,
        AudioSelection,
    }

    public enum PIPActionType
    {
        Add,
        Delete,
        Move,
        Position,
    }

    public enum ScreenCaptureActionType
    {
        Add,
        Delete,
        Paramater,
    }

    public enum CameraActionType
    {
        Add,
        Delete,
        Paramater,
    }

    public enum TimelineActionType
    {
        WaveForm,
        MuteAll,
    }

    public enum TitleActionType
    {
        Add,
        Delete,
        Clear,
        ClipAdd,
        ClipDelete,
        Edit,
        Move,
        Blod,
        Italic,
        Underline,
        Color,
        FontFamily,
        FontSize,
        Alignment,
        Animation,
        Speed,
    }

    public enum TrackActionType
    {
        Add,
        Delete,
        Mute,
        Sync,
        Rename,
        RemoveAll,
        RestoreAll,
        AddFile,
    }

    /// <summary>
    /// An undo item that carries a second history manager for the steps that belong to it.
    /// </summary>
    public interface ActionSecondaryManager
    {
        HistoryActionManager SecondaryManager { get; set; }
    }
}
