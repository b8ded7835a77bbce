using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;
using Layer = PsdFile.Layer;

/// <summary>Custom roles made from a PSD the test writes (PsdFile), in the single-mode program.</summary>
public class PsdRoleTests : IClassFixture<SignInServer>
{
    const string Window = "UI_root/Panel_window", Content = Window + "/Panel_display_role/Panel_Custom/scrollView/content",
        Settings = Window + "/Panel_display_create/Panel_display_roleSetting";

    // A face as a template layers it: the groups eye_L and eye_R each hold a layer "pupil" over a layer "white".
    static string Face() => PsdFile.Write(new Layer("mouth_L", 40, 26, 44, 32),
        new Layer("eye_L", 20, 34, 28, 46, new Layer("pupil", 22, 38, 26, 42), new Layer("white", 20, 34, 28, 46)),
        new Layer("eye_R", 20, 18, 28, 30, new Layer("pupil", 22, 22, 26, 26), new Layer("white", 20, 18, 28, 30)),
        new Layer("face", 8, 8, 56, 56));

    // The View's role made from Face(): one object a layer or group, bottom first.
    static string Model(string id, string mouth = "") =>
        "\n" + id + "\n  model\n    face\n    white\n    pupil\n    eye_R\n    white\n    pupil\n    eye_L\n    mouth_L" + mouth + "\n";

    static JArray Roles(Studio studio) => (JArray)JObject.Parse(File.ReadAllText(Path.Combine(studio.Data, "CustomRole.json")))["roles"];

    // M6: a PSD whose two eye groups hold layers of the same names, picked in the create panel, is uploaded, converted
    // and downloaded; the role is added to CustomRole.json with its icon and the View shows it with all its layers.
    [Fact]
    public void PsdWithRepeatedLayerNamesBecomesARole()
    {
        using var studio = StudioTests.Start();
        studio.Send("click " + Window + "/Panel_left/toggles1", "click " + Window + "/Panel_display_role/toggles1", "click " + Content + "/btnCreateNew",
            "file " + Face(), "click " + Window + "/Panel_display_create/Panel_display_create1/btnUpLoad");
        studio.WaitFor("[Log] AIHandler: drive on");
        string view = studio.Tree();
        JToken role = Assert.Single(Roles(studio));
        Assert.True(File.Exists(Path.Combine(studio.Data, "CustomRole", (string)role["modelAddress"], "icon.png")));
        Assert.Contains(Model((string)role["id"]), view);
    }

    // M7: in a custom role's settings the mouth-corner slider and the exaggeration toggle with its slider are saved in
    // the role's parameters and reach the View's role, whose mouth_L turns by (smile * 1.5 + 0.5) * 30 degrees; a new
    // PSD gives the role a new model folder and keeps its parameters; exit shows the role list again.
    [Fact]
    public void RoleSettingsSaveTheParametersAndChangeThePsd()
    {
        string data = Directory.CreateTempSubdirectory("studio").FullName, smile = Path.Combine(data, "face.txt");
        Directory.CreateDirectory(Path.Combine(data, "CustomRole", "a"));
        foreach (string file in Directory.GetFiles(Path.Combine(Studio.Root, "Assets/StreamingAssets/defaultRes/psdRoles/paper_girl")))
            File.Copy(file, Path.Combine(data, "CustomRole", "a", Path.GetFileName(file)));
        File.WriteAllText(Path.Combine(data, "CustomRole.json"),
            "{\"roles\":[{\"id\":\"role-a\",\"name\":\"甲\",\"modelAddress\":\"a\",\"curParam\":\"默认\",\"modelParams\":[{\"name\":\"默认\"}]}]}");
        File.WriteAllText(smile, "mouthSmileLeft 0.4");
        using var studio = StudioTests.StartWith("STUDIO_FACE", smile, data);
        string parameters = Settings + "/parameterDetail/";
        studio.Send("click " + Window + "/Panel_left/toggles1", "click " + Window + "/Panel_display_role/toggles1", "enter " + Content + "/role-a",
            "click " + Content + "/role-a/HoverMask/btnEdit", "set " + parameters + "mouth_2/slider 0.5", "set " + parameters + "tgMoxing on",
            "set " + parameters + "mouth_4/slider 0.5", "click " + Settings + "/btnSave");
        Assert.Contains("mouth_L [at (-0.04, 0.00, 0.00), turn (0.00, 0.00, 33.00)]", studio.Tree("role-a"));
        JToken saved = Roles(studio)[0]["modelParams"][0];
        Assert.Equal((0.5f, 1f, 0.5f), ((float)saved["mouth_2"], (float)saved["mouth_3"], (float)saved["mouth_4"]));
        studio.Send("file " + Face(), "click " + Settings + "/btnChangePsd");
        studio.WaitFor("[Log] AIHandler: drive on");
        studio.Send("wait 0.1"); // the new model's rig turns mouth_L from the next frame on
        Assert.Contains(Model("role-a", " [turn (0.00, 0.00, 33.00)]"), studio.Tree());
        string address = (string)Roles(studio)[0]["modelAddress"];
        Assert.NotEqual("a", address);
        Assert.True(File.Exists(Path.Combine(data, "CustomRole", address, "model.fbx")));
        studio.Send("click " + Settings + "/btnExit");
        Assert.Contains("role-a [on]", studio.Tree(Content));
    }
}
