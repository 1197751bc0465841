using TrialInfo;

namespace MultiCamCaptureEditor.Tests;

public class TrialTests
{
    // App.initTrialWindow opens the main window only while GetTrialTime() > 0, and the
    // 60-second check in MainWindow shows the expiry dialog when UpdateLocalTrialTime() <= 0.
    [Fact]
    public void TrialServiceRefuses()
    {
        Assert.False(TrialManager.registerUser(false));
        Assert.True(TrialManager.GetTrialTime() <= 0);
        Assert.True(TrialManager.UpdateLocalTrialTime() <= 0);
        Assert.False(TrialManager.CheckInternet());
    }
}
