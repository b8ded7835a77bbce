using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>The role lists (built-in, custom, Live2D) and the camera preview, in the single-mode program.</summary>
public class RoleTests : IClassFixture<SignInServer>
{
    const string Window = "UI_root/Panel_window", Roles = Window + "/Panel_display_role";

    static JArray RolesIn(string data, string file)
    {
        return (JArray)JObject.Parse(File.ReadAllText(Path.Combine(data, file)))["roles"];
    }

    // M4: the built-in list holds the built-in roles and then the default custom roles of DefaultCustomRoleSet.json;
    // each chosen row shows its role in the View, comes back after the expression editor, and the last choice is in
    // Scene.json after quitting.
    [Fact]
    public void BuiltInListShowsBuiltInAndDefaultCustomRoles()
    {
        using var studio = StudioTests.Start();
        string group = Roles + "/Panel_DefaultRole/scrollView/group";
        studio.Send("click " + Window + "/Panel_left/toggles1", "click " + group + "/CustomToggle#1");
        Assert.Contains("\nnvpu2(Clone) [playing Breath]\n", studio.Tree());
        studio.Send("click " + group + "/CustomToggle#5");
        string view = studio.Tree();
        Assert.Contains("\npsd-default-1\n  model\n", view);
        Assert.DoesNotContain("nvpu2(Clone)", view);
        studio.Send("click " + Window + "/Panel_left/toggles5", "click " + Window + "/Panel_display_expression/tgs1",
            "click " + Window + "/Panel_display_expression/Create_Panel/btnCreate", "click " + Window + "/Panel_display_editExp/btnSave");
        Assert.Contains("\npsd-default-1\n  model\n", studio.Tree());
        studio.Send("quit");
        Assert.True(studio.Exited(10));
        JToken cache = JObject.Parse(File.ReadAllText(Path.Combine(studio.Data, "Scene.json")))["cache"];
        Assert.Equal((1, "psd-default-1", "纸片少女"), ((int)cache["roleType"], (string)cache["roleIndex"], (string)cache["roleName"]));
    }

    // M5: the custom roles of CustomRole.json are listed; the chosen one shows in the View, a new name is saved at
    // once, and deleting asks first and then shows the role that is left.
    [Fact]
    public void CustomRolesAreListedChosenRenamedAndDeleted()
    {
        string data = Directory.CreateTempSubdirectory("studio").FullName;
        foreach (string folder in new[] { "a", "b" })
        {
            Directory.CreateDirectory(Path.Combine(data, "CustomRole", folder));
            foreach (string file in Directory.GetFiles(Path.Combine(Studio.Root, "Assets/StreamingAssets/defaultRes/psdRoles/paper_girl")))
                File.Copy(file, Path.Combine(data, "CustomRole", folder, Path.GetFileName(file)));
        }
        File.WriteAllText(Path.Combine(data, "CustomRole.json"),
            "{\"roles\":[{\"id\":\"role-a\",\"name\":\"甲\",\"modelAddress\":\"a\"},{\"id\":\"role-b\",\"name\":\"乙\",\"modelAddress\":\"b\"}]}");
        using var studio = StudioTests.Start(data);
        string content = Roles + "/Panel_Custom/scrollView/content";
        studio.Send("click " + Window + "/Panel_left/toggles1", "click " + Roles + "/toggles1");
        string list = studio.Tree(content);
        Assert.All(new[] { "role-a [off]", "[input \"甲\"]", "role-b [off]", "[input \"乙\"]" }, shown => Assert.Contains(shown, list));
        studio.Send("click " + content + "/role-b", "set " + content + "/role-b/InputField 丙");
        Assert.Contains("\nrole-b\n  model\n", studio.Tree());
        Assert.Equal("丙", (string)RolesIn(data, "CustomRole.json")[1]["name"]);
        studio.Send("enter " + content + "/role-b", "click " + content + "/role-b/HoverMask/btnDelete");
        Assert.Contains("[\"删除【丙】 角色将无法恢复\"]", studio.Tree("UI_root/DoubleButtonBox"));
        Assert.Equal(2, RolesIn(data, "CustomRole.json").Count);
        studio.Send("click UI_root/DoubleButtonBox/btnOk");
        string view = studio.Tree();
        Assert.Contains("\nrole-a\n  model\n", view);
        Assert.DoesNotContain("role-b", view);
        Assert.Equal(new[] { "role-a" }, RolesIn(data, "CustomRole.json").Select(r => (string)r["id"]));
    }

    // M8: a model3.json picked in the open-file dialog is copied into its role folder with its parameters as blend
    // shapes and listed (an older main.model3.json beside it is replaced); a main.model3.json whose moc3 is missing
    // is not imported; chosen again after a built-in role, it shows in the View and its motions fill the action
    // list; it is renamed, and deleted with its folder after the confirm box.
    [Fact]
    public void Live2DRoleIsImportedChosenRenamedAndDeleted()
    {
        string model = Live2DModel.Write(Directory.CreateTempSubdirectory("live2d").FullName, "hiyori",
            new[] { "ParamAngleX", "ParamMouthOpenY" }, "idle", "wave");
        File.WriteAllText(Path.Combine(Path.GetDirectoryName(model), "main.model3.json"), "{}");
        string broken = Live2DModel.Write(Directory.CreateTempSubdirectory("live2d").FullName, "main", new[] { "ParamAngleY" });
        File.Delete(Path.Combine(Path.GetDirectoryName(broken), "main.moc3"));
        using var studio = StudioTests.Start();
        string group = Roles + "/Panel_Live2D/scrollView/group";
        studio.Send("click " + Window + "/Panel_left/toggles1", "click " + Roles + "/toggles2", "file " + broken, "click " + group + "/addmodel",
            "file " + model, "click " + group + "/addmodel", "wait 0.5");
        studio.Tree();
        JToken role = Assert.Single(RolesIn(studio.Data, "Live2DRole.json"));
        Assert.Single(Directory.GetDirectories(Path.Combine(studio.Data, "Live2DRole")));
        string id = (string)role["id"], folder = Path.Combine(studio.Data, "Live2DRole", id);
        Assert.Equal("hiyori", (string)role["name"]);
        Assert.Equal(new[] { "ParamAngleX", "ParamMouthOpenY" }, role["runtimeConfigInfo"]["bsInfo"].Select(b => (string)b["bs_name"]));
        Assert.All(new[] { "main.model3.json", "hiyori.moc3", "motions/wave.motion3.json" }, f => Assert.True(File.Exists(Path.Combine(folder, f)), f));
        Assert.Contains(id + " [on]\n", studio.Tree(group));
        studio.Send("click " + Roles + "/toggles0", "click " + Roles + "/Panel_DefaultRole/scrollView/group/CustomToggle#1");
        Assert.DoesNotContain("\nLive2D\n", studio.Tree());
        studio.Send("click " + Roles + "/toggles2", "click " + group + "/" + id, "click " + Window + "/Panel_left/toggles4");
        Assert.Contains("\nLive2D\n  main\n", studio.Tree());
        string actions = studio.Tree(Window + "/Panel_display_action");
        Assert.Contains("[\"动作2\"]", actions);
        Assert.DoesNotContain("动作3", actions);
        studio.Send("click " + Window + "/Panel_left/toggles1", "set " + group + "/" + id + "/InputField 小樱");
        studio.Tree();
        Assert.Equal("小樱", (string)RolesIn(studio.Data, "Live2DRole.json")[0]["name"]);
        studio.Send("enter " + group + "/" + id, "click " + group + "/" + id + "/HoverMask/btnDelete");
        Assert.Contains("[\"删除【小樱】 角色将无法恢复\"]", studio.Tree("UI_root/DoubleButtonBox"));
        studio.Send("click UI_root/DoubleButtonBox/btnOk");
        Assert.DoesNotContain(id, studio.Tree(group));
        Assert.Empty(RolesIn(studio.Data, "Live2DRole.json"));
        Assert.False(Directory.Exists(folder));
    }

    // M16: a right click on a Live2D row opens its menu, 删除 and 表情; 表情 opens the role's expression mapping.
    [Fact]
    public void RightClickOnALive2DRowOpensItsMenu()
    {
        string model = Live2DModel.Write(Directory.CreateTempSubdirectory("live2d").FullName, "hiyori", new[] { "ParamMouthOpenY" });
        using var studio = StudioTests.Start();
        string group = Roles + "/Panel_Live2D/scrollView/group", menu = "UI_root/Panel_MenuBackground(Clone)/Panel_rightClickMenu";
        studio.Send("click " + Window + "/Panel_left/toggles1", "click " + Roles + "/toggles2", "file " + model, "click " + group + "/addmodel", "wait 0.5");
        studio.Tree();
        studio.Send("rclick " + group + "/" + (string)Assert.Single(RolesIn(studio.Data, "Live2DRole.json"))["id"]);
        Assert.Matches("Button\\n\\s+Text \\[\"删除\"\\]\\n\\s+Button1\\n\\s+Text \\[\"表情\"\\]", studio.Tree(menu));
        studio.Send("click " + menu + "/Button1");
        Assert.Contains("\n  Panel_display_expMapping\n", studio.Tree(Window));
    }

    // M15: the webcam's frame shows on the face-capture preview, also when the saved camera is past the camera list
    // (the first camera is opened and saved). With no camera the fault box shows once; its button and the preview's
    // reconnect button each have the View open the saved camera again.
    [Fact]
    public void CameraFrameReachesThePreviewAndAFaultAsksToReconnect()
    {
        string frame = Path.Combine(Directory.CreateTempSubdirectory("frame").FullName, "frame.tga");
        var image = new byte[18 + 48 * 32 * 3];
        (image[2], image[12], image[14], image[16]) = (2, 48, 32, 24); // an uncompressed 48x32 TGA, 24 bits a pixel
        File.WriteAllBytes(frame, image);
        string data = Directory.CreateTempSubdirectory("studio").FullName;
        File.WriteAllText(Path.Combine(data, "Setting.json"), "{\"cameraIndex\":1,\"cameraShowEnable\":true}");
        using (var studio = StudioTests.StartWith("STUDIO_WEBCAM_FRAME", frame, data))
        {
            studio.Send("wait 0.5");
            Assert.Contains("camPanel [texture 48x32]", studio.Tree(Window + "/Panel_display_faceCapture"));
            Assert.Equal(0, (int)JObject.Parse(File.ReadAllText(Path.Combine(data, "Setting.json")))["cameraIndex"]);
        }
        const string noCamera = "[Error] AIHandler: no camera 0 (0 found)";
        using var faulty = StudioTests.StartWith("STUDIO_WEBCAMS", ";");
        faulty.Send("wait 0.5");
        Assert.Contains("[\"摄像头异常，请检查连接，点确定重连\"]", faulty.Tree("UI_root/OneButtonBox"));
        faulty.Send("click UI_root/OneButtonBox/btnOk", "wait 0.5");
        Assert.DoesNotContain("OneButtonBox", faulty.Tree("UI_root"));
        Assert.Equal(2, faulty.Output.Split(noCamera).Length - 1);
        faulty.Send("click " + Window + "/Panel_display_faceCapture/camPanel/btnRecon");
        faulty.Tree();
        Assert.Equal(3, faulty.Output.Split(noCamera).Length - 1);
    }
}
