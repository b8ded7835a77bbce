using Xunit;

public class LauncherTests
{
    // L4: the SMS panel's switch shows the QR panel, which asks the sign-in service for a QR code at once.
    [Fact]
    public void SwitchShowsTheQrPanel()
    {
        using var launcher = new Studio("FentaRoVirtual");
        Assert.Contains("  objVerCode", launcher.Tree("Launcher"));
        launcher.Send("click Launcher/objVerCode/btnSwitch", "wait 1");
        string tree = launcher.Tree("Launcher");
        Assert.DoesNotContain("objVerCode", tree);
        Assert.Contains("  objQRCode", tree);
        Assert.Matches("imgQR \\[sprite |btnQRError\\n.*出错了", tree);
    }
}
