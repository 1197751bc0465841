using IPPCS;

namespace MultiCamCaptureEditor.Tests;

public class PurchaseTests
{
    // The Upgrade button's path looks the upgrade up by its internal name in the store's catalogue;
    // the purchase stand-in offers nothing, so nothing is bought until a test records it.
    [Fact]
    public void UpgradeIsUnpaidUntilATestRecordsThePurchase()
    {
        Assert.False(PurchaseMCCE.CanGetItem());
        Assert.False(PurchaseMCCE.IsPurchased());

        IPPAdapter.MarkPurchasedForTest(new IPP_Item { id = "upgrade", internal_name = "MultiCam_Capture_WP" });

        Assert.True(PurchaseMCCE.IsPurchased());
    }
}
