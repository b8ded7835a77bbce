using Xunit;

public class SplitTests : IClassFixture<SignInServer>
{
    // M21: the View and the Menu as two programs: the Menu's calls run in the View, and the camera frame the
    // View writes to shared memory shows on the Menu's preview.
    [Fact]
    public void MenuDrivesTheViewInAnotherProgram()
    {
        using var view = new Studio("FentaRoVirtualView/FentaRoVirtualView");
        using var menu = new Studio("FentaRoVirtualMenu/FentaRoVirtualMenu", view.Data, "true");
        view.WaitFor("[Log] Start up.");
        menu.Send("wait 1");
        Assert.Contains("camPanel [texture 640x480]", menu.Tree("UI_root/Panel_window/Panel_display_faceCapture"));
        menu.Send("click UI_root/Panel_window/Panel_left/toggles1",
            "click UI_root/Panel_window/Panel_display_role/Panel_DefaultRole/scrollView/group/CustomToggle#1");
        menu.Tree();
        Assert.Contains("nvpu2(Clone)", view.Tree());
        Assert.DoesNotContain("Start up.", menu.Output);
    }
}
