// Stand-in for the outside source-sync library: its sync modes and clip kinds.
namespace MultiCamCaptureEditor.Helper
{
    /// <summary>
    /// How the sources are lined up. The timeline names the modes AUDIOSYNC, MARKER and
    /// SHOOTINGDATE; the project file code names the same modes ANALYSE_AUDIO, BY_MARKER and
    /// BY_DATE.
    /// </summary>
    public enum SyncType
    {
        Timecode,
        ANALYSE_AUDIO,
        BY_MARKER,
        BY_DATE,
        AUDIOSYNC = ANALYSE_AUDIO,
        MARKER = BY_MARKER,
        SHOOTINGDATE = BY_DATE,
    }

    public enum SyncClipType
    {
        AUDIO,
        PICTURE,
    }
}
