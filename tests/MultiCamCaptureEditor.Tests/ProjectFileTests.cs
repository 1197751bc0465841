using MultiCamCaptureEditor.Helper;

namespace MultiCamCaptureEditor.Tests;

// The .mcceproj job (save, open, recent list) as far as it runs without WPF types: Track and Clip
// themselves hold WPF colours and visibilities, so only the format's rules and the recent list
// are called here.
public class ProjectFileTests
{
    [Fact]
    public void TypeNamesReadBackAsTheyWereSaved()
    {
        // Track's and Clip's enums are compared as numbers: as types they would load Track and Clip.
        for (Track.TrackType type = Track.TrackType.MultiCam; type < Track.TrackType.Unknown; type++)
        {
            Track.TrackType expected = type == Track.TrackType.Microphone ? Track.TrackType.Audio : type;
            Assert.Equal((int)expected, (int)MCCEProjectHelper.String2TrackType(MCCEProjectHelper.TrackType2String(type) + "2"));
        }
        Assert.Equal("MultiCam_Track", MCCEProjectHelper.TrackType2String(Track.TrackType.Main));

        for (Clip.ClipType type = Clip.ClipType.Title; type < Clip.ClipType.Unknown; type++)
        {
            Assert.Equal((int)type, (int)MCCEProjectHelper.String2ClipType(MCCEProjectHelper.ClipType2String(type)));
        }
        Assert.Equal((int)Clip.ClipType.Unknown, (int)MCCEProjectHelper.String2ClipType(""));

        // The timeline's sync names and the project file's are one value each.
        Assert.Equal(SyncType.AUDIOSYNC, MCCEProjectHelper.String2SyncType(MCCEProjectHelper.SyncType2String(SyncType.AUDIOSYNC)));
        Assert.Equal(SyncType.MARKER, MCCEProjectHelper.String2SyncType(MCCEProjectHelper.SyncType2String(SyncType.MARKER)));
        Assert.Equal(SyncType.SHOOTINGDATE, MCCEProjectHelper.String2SyncType(MCCEProjectHelper.SyncType2String(SyncType.SHOOTINGDATE)));
        Assert.Equal(SyncType.ANALYSE_AUDIO, MCCEProjectHelper.String2SyncType("Timecode"));
    }

    [Fact]
    public void ATruncatedProjectFileOpensAsNoDocument()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mcceproj");
        File.WriteAllText(path, "<MCCEProject><Sequence>");

        Assert.Equal(-1, MCCEProjectHelper.OpenMCCEProject(path));
        File.Delete(path);
    }

    [Fact]
    public void RecentProjectsKeepEachFileOnceNewestLast()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "recent-" + Guid.NewGuid().ToString("N")));

        RecentProjectsManager.SaveRecentProject(@"C:\Projects\First.mcceproj");
        RecentProjectsManager.SaveRecentProject(@"C:\Projects\Second.mcceproj");
        RecentProjectsManager.SaveRecentProject(@"c:\projects\first.mcceproj");
        RecentProjectsManager.LoadRecentFile();

        Assert.Equal(new[] { @"C:\Projects\Second.mcceproj", @"c:\projects\first.mcceproj" }, RecentProjectsManager.RecentProjects);
    }
}
