using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>VRM and MMD roles, their expression mapping and actions, on model files the tests write (ModelFiles).</summary>
public class ModelTests : IClassFixture<SignInServer>
{
    const string Window = "UI_root/Panel_window", Models = Window + "/Panel_display_role/Panel_VRM/scrollView/group",
        Mapping = Window + "/Panel_display_expMapping", Actions = Window + "/Panel_display_action";

    // Imports a model file on the role panel's VRM tab, as the open-file dialog returns it.
    internal static void Import(Studio studio, string file)
    {
        studio.Send("click " + Window + "/Panel_left/toggles1", "click " + Window + "/Panel_display_role/toggles3",
            "file " + file, "click " + Models + "/addmodel", "wait 1");
        studio.Tree();
    }

    static JToken Saved(Studio studio, string file) => JObject.Parse(File.ReadAllText(Path.Combine(studio.Data, file)));

    // M9: a .vrm that does not parse is not imported; a .pmx and a .vrm are imported and listed; 一键匹配 maps the VRM
    // role's blend shapes by their names and by the VRM groups that bind them; choosing the MMD role shows its model
    // instead.
    [Fact]
    public void VrmAndMmdModelsAreImportedMappedAndChosen()
    {
        string broken = Path.Combine(Directory.CreateTempSubdirectory("model").FullName, "Broken.vrm");
        File.WriteAllText(broken, "not a model");
        using var studio = StudioTests.Start();
        Import(studio, broken);
        Assert.DoesNotContain("processObj", studio.Tree(Models));
        Import(studio, ModelFiles.Pmx());
        Import(studio, ModelFiles.Vrm());
        studio.Send("click UI_root/DoubleButtonBox/btnOk");
        string list = studio.Tree(Models);
        Assert.Contains("[input \"Avatar\"]", list);
        Assert.Contains("[input \"Dancer\"]", list);
        var roles = Saved(studio, "VRMRole.json")["roles"];
        Assert.Equal(new[] { false, true }, roles.Select(r => (bool)r["isMMD"]));
        Assert.Equal(2, Directory.GetDirectories(Path.Combine(studio.Data, "VRMRole")).Length);
        var map = roles[0]["runtimeConfigInfo"]["mapList"];
        // Blink_L by its own name to 左眼闭合 (slot 8), Mouth by its group "A" to 张嘴 (slot 24).
        Assert.Equal((0, 1), ((int)map[8], (int)map[24]));
        Assert.Contains("\nAvatar [playing Breath]\n  Face", studio.Tree());
        studio.Send("click " + Models + "/" + roles[1]["id"]);
        string scene = studio.Tree();
        Assert.Matches("\nMmdGameObject \\[[^\n]*\\]\n  Bones\n    センター [^\n]*\n      頭 ", scene);
        Assert.DoesNotContain("\nAvatar", scene);
    }

    // M10: on a VRM role imported without auto-map, the mapping panel picks a blend shape by hand, auto-maps the
    // rest and saves: the role JSON holds both. Opened after it for a role stored without a mapping, the panel picks
    // and clears without a fault.
    [Fact]
    public void ExpressionMappingOfAVrmRoleIsSaved()
    {
        string row, data;
        using (var studio = StudioTests.Start())
        {
            data = studio.Data;
            Import(studio, ModelFiles.Vrm());
            row = Models + "/" + Saved(studio, "VRMRole.json")["roles"][0]["id"];
            studio.Send("click UI_root/DoubleButtonBox/btnCancel", "enter " + row, "click " + row + "/HoverMask/btnAnimoji",
                "set " + Mapping + "/mapperPanel/ExpMapperObj#0/dpShape 2", "click " + Mapping + "/btnAutoMap", "click " + Mapping + "/btnSave");
            studio.Tree();
            var map = Saved(studio, "VRMRole.json")["roles"][0]["runtimeConfigInfo"]["mapList"];
            Assert.Equal((1, 0, 1), ((int)map[0], (int)map[8], (int)map[24]));
            studio.Send("quit");
            Assert.True(studio.Exited(10));
        }
        JObject roles = JObject.Parse(File.ReadAllText(Path.Combine(data, "VRMRole.json")));
        var plain = (JObject)roles["roles"][0].DeepClone();
        plain["id"] = "plain";
        plain.Remove("runtimeConfigInfo");
        ((JArray)roles["roles"]).Add(plain);
        File.WriteAllText(Path.Combine(data, "VRMRole.json"), roles.ToString());
        using var again = StudioTests.Start(data);
        again.Send("click " + Window + "/Panel_left/toggles1", "click " + Window + "/Panel_display_role/toggles3",
            "enter " + row, "click " + row + "/HoverMask/btnAnimoji", "click " + Mapping + "/btnExit", "click UI_root/DoubleButtonBox/btnOk",
            "enter " + Models + "/plain", "click " + Models + "/plain/HoverMask/btnAnimoji", "set " + Mapping + "/mapperPanel/ExpMapperObj#0/dpShape 0",
            "click " + Mapping + "/btnClear", "click UI_root/DoubleButtonBox/btnOk");
        Assert.Contains("\n  Panel_display_expMapping\n", again.Tree(Window));
        Assert.DoesNotContain("[Exception]", again.Output);
    }

    // M11: a built-in action plays on the built-in role; an MMD role plays a .vmd imported into its action list.
    [Fact]
    public void ActionsPlayOnTheRole()
    {
        using var studio = StudioTests.Start();
        studio.Send("click " + Window + "/Panel_left/toggles4", "click " + Actions + "/scrollView/group_/CustomToggle#9");
        Assert.Contains("zhangyuniang2(Clone) [playing Waving]", studio.Tree());
        Import(studio, ModelFiles.Pmx());
        studio.Send("click " + Window + "/Panel_left/toggles4", "file " + ModelFiles.Vmd(), "click " + Actions + "/mmdActions/btnCreateNew", "wait 1");
        Assert.Contains("[input \"Nod\"]", studio.Tree(Actions));
        studio.Send("click " + Actions + "/mmdActions/mmdActionsScrollView/mmdActionsGroupRoot/CustomToggle");
        string motion = Path.Combine(studio.Data, "MMDAction", (string)Saved(studio, "MMDAction.json")["actions"][0]["id"], "action.vmd");
        Assert.Matches("\nMmdGameObject \\[[^\n]*playing " + Regex.Escape(motion) + "\\]\n", studio.Tree());
    }
}
