using System.IO;
using Xunit;

/// <summary>The View's camera and the face it tracks, in the single-mode program.</summary>
public class ViewTests : IClassFixture<SignInServer>
{
    const string Window = "UI_root/Panel_window", Capture = Window + "/Panel_display_faceCapture", Camera = "Single/Main Camera";

    // Chooses a row of the built-in role list (5 is the default PSD role 纸片少女).
    static void Choose(Studio studio, int row)
    {
        studio.Send("click " + Window + "/Panel_left/toggles1",
            "click " + Window + "/Panel_display_role/Panel_DefaultRole/scrollView/group/CustomToggle#" + row);
    }

    // The face tracker's input: a file of "name value" lines (STUDIO_FACE).
    static string FaceFile(string lines)
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory("face").FullName, "face.txt");
        File.WriteAllText(path, lines);
        return path;
    }

    // The view: a drag pans a 2D role's camera and the wheel zooms; locked, neither moves it; reset goes back to the
    // scene's view. A role's view is kept when another role is chosen, and comes back with it after a restart.
    [Fact]
    public void TheMouseMovesTheViewAndARoleGetsItsViewBack()
    {
        string data;
        using (var studio = StudioTests.Start())
        {
            data = studio.Data;
            Choose(studio, 5);
            Assert.Equal("Main Camera [size 5]", studio.Tree(Camera).Trim());
            studio.Send("mouse 0 60 0", "scroll 2");
            string moved = studio.Tree(Camera).Trim();
            Assert.Equal("Main Camera [at (-0.60, 0.00, 0.00), size 4]", moved);
            studio.Send("click " + Window + "/Panel_left/toggles0", "set " + Capture + "/tgViewLocker on", "mouse 0 60 0", "scroll 2");
            Assert.Equal(moved, studio.Tree(Camera).Trim());
            studio.Send("click " + Capture + "/btnDefaultView");
            Assert.Equal("Main Camera [size 5]", studio.Tree(Camera).Trim());
            studio.Send("set " + Capture + "/tgViewLocker off", "mouse 0 0 30", "scroll -2");
            Choose(studio, 2);
            Assert.Equal("Main Camera", studio.Tree(Camera).Trim());
            studio.Send("quit");
            Assert.True(studio.Exited(10));
        }
        Assert.Contains("\"id\": \"psd-default-1\"", File.ReadAllText(Path.Combine(data, "RoleTrans.json")));
        using var again = StudioTests.Start(data);
        Choose(again, 5);
        Assert.Equal("Main Camera [at (0.00, -0.30, 0.00), size 6]", again.Tree(Camera).Trim());
    }

    // M14: crop, set in the face-capture panel, lets the View move a PSD role's pupils with the eyes, and is back
    // after a restart; a face that is not whole in the frame shows the face-not-full tip until it is whole again.
    [Fact]
    public void CropReachesTheViewAndTheFaceNotFullTipShows()
    {
        string face = FaceFile("eyeLookUpLeft 1\neyeLookUpRight 1\n"), data;
        using (var studio = StudioTests.StartWith("STUDIO_FACE", face))
        {
            data = studio.Data;
            Choose(studio, 5);
            Assert.Contains("pupil_L [at (-0.00, 0.00, 0.00)]", studio.Tree("psd-default-1"));
            studio.Send("click " + Window + "/Panel_left/toggles0", "set " + Capture + "/crop on");
            Assert.Contains("pupil_L [at (0.00, 0.02, 0.00)]", studio.Tree("psd-default-1"));
            Assert.DoesNotContain("faceFullTips", studio.Tree(Capture));
            File.AppendAllText(face, "face part\n");
            studio.Send("wait 0.3");
            Assert.Contains("\n  faceFullTips\n", studio.Tree(Capture));
            File.AppendAllText(face, "face whole\n");
            studio.Send("wait 0.3");
            Assert.DoesNotContain("faceFullTips", studio.Tree(Capture));
            studio.Send("quit");
            Assert.True(studio.Exited(10));
        }
        using var again = StudioTests.StartWith("STUDIO_FACE", face, data);
        again.Send("wait 0.3");
        Assert.Contains("pupil_L [at (0.00, 0.02, 0.00)]", again.Tree("psd-default-1"));
        Assert.Contains("crop [on]", again.Tree(Capture));
    }

    // M20: the tracked face drives a built-in role: the mouth opens and the neck turns. In the expression editor,
    // where the drive is off, the face does not reach the role, and an eye slider holds the eyes at its angle. A saved
    // expression drives a role's blend shape that its name maps, and not one whose name maps to no expression.
    [Fact]
    public void TheFaceDrivesARoleUnlessTheDriveIsOff()
    {
        using var studio = StudioTests.StartWith("STUDIO_FACE", FaceFile("jawOpen 0.8\nyaw 0.3\n"));
        studio.Send("wait 0.3");
        string role = studio.Tree("zhangyuniang2(Clone)");
        Assert.Contains("A25_jawOpen 80]", role);
        Assert.Contains("Neck [at (0.00, 0.25, 0.00), turn (0.00, 351.41, 0.00)]", role);
        studio.Send("click " + Window + "/Panel_left/toggles5", "click " + Window + "/Panel_display_expression/tgs1",
            "click " + Window + "/Panel_display_expression/Create_Panel/btnCreate", "wait 0.3");
        string edited = studio.Tree("nvhai(Clone)");
        Assert.DoesNotContain("jawOpen", edited);
        Assert.Contains("Neck [at (0.00, 0.25, 0.00)]\n", edited);
        string editor = Window + "/Panel_display_editExp", created = Window + "/Panel_display_expression/Create_Panel";
        studio.Send("set " + editor + "/slidersPanel/eyeLookDown_L/slider 1", "wait 0.2");
        Assert.Contains("LeftEye [turn (10.00, 0.00, 0.00)]", studio.Tree("nvhai(Clone)"));
        studio.Send("wait 0.2");
        Assert.Contains("LeftEye [turn (10.00, 0.00, 0.00)]", studio.Tree("nvhai(Clone)"));
        studio.Send("set " + editor + "/slidersPanel/cheekBlush/slider 0.35", "click " + editor + "/btnSave");
        studio.Tree();
        var saved = (string)HotKeyExpressionTests.Saved(studio.Data, "Expression.json")["createsExps"][1]["id"];
        Choose(studio, 3);
        studio.Send("click " + Window + "/Panel_left/toggles5", "click " + created + "/group/" + saved, "wait 0.3");
        Assert.Equal("Body [eyeLookDown_L 100]", studio.Tree("xionggui2(Clone)/Body").Trim());
    }
}
