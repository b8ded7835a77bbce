using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>The hotkey slots and the user's expressions, in the single-mode program.</summary>
public class HotKeyExpressionTests : IClassFixture<SignInServer>
{
    const string Window = "UI_root/Panel_window", HotKeys = Window + "/Panel_display_hotkey", Slots = HotKeys + "/panelHotKeySetting",
        Created = Window + "/Panel_display_expression/Create_Panel", Editor = Window + "/Panel_display_editExp";

    // The numbers of the slots that show their "unusable" mark (child 3).
    static string Marked(Studio studio)
    {
        return string.Concat(studio.Tree(Slots).Split("objHotKeySettings").Skip(1).Where(slot => slot.Contains("unusable")).Select(slot => slot[0]));
    }

    internal static JObject Saved(string data, string file) => JObject.Parse(File.ReadAllText(Path.Combine(data, file)));

    // M12: an action dragged onto a slot plays on the role with the in-window Alt+key, and a cleared slot is empty in
    // HotKey.json. An MMD role restored at start marks the slots it cannot use (a Live2D motion's) as choosing it in
    // the list does, with an empty slot and a ninth one (a Live2D motion's too, with no row) in HotKey.json; the panel
    // then collapses, expands and collapses.
    [Fact]
    public void HotKeysPlayActionsAndAnMmdRoleMarksTheSlotsItCannotUse()
    {
        string data, model;
        using (var studio = StudioTests.Start())
        {
            data = studio.Data;
            studio.Send("wait 0.5", "click " + HotKeys + "/tgExpand", "click " + Window + "/Panel_left/toggles4",
                "drag " + Window + "/Panel_display_action/scrollView/group_/CustomToggle#9 " + Slots + "/objHotKeySettings0", "wait 0.3", "key LeftAlt+Q", "wait 0.3");
            Assert.Contains("\nzhangyuniang2(Clone) [playing Waving]\n", studio.Tree());
            studio.Send("click " + Slots + "/objHotKeySettings0/btnClear");
            Assert.Contains("objHotKeySettings0\n    icon\n    Text [\"\"]", studio.Tree(Slots));
            Assert.Equal("", (string)Saved(data, "HotKey.json")["models"][0]["type"]);
            ModelTests.Import(studio, ModelFiles.Pmx());
            model = (string)Saved(data, "VRMRole.json")["roles"][0]["id"];
            studio.Send("quit");
            Assert.True(studio.Exited(10));
        }
        JToken cache = Saved(data, "Scene.json")["cache"];
        Assert.Equal((4, model), ((int)cache["roleType"], (string)cache["roleIndex"]));
        JObject hotKeys = Saved(data, "HotKey.json");
        hotKeys["models"][1]["type"] = "L2dAction";
        hotKeys["models"][1]["mapId"] = "live2d-role:0";
        hotKeys["models"][0] = null;
        ((JArray)hotKeys["models"]).Add(new JObject { ["name"] = "", ["type"] = "L2dAction", ["mapId"] = "live2d-role:1", ["icon"] = "", ["keycode"] = "o" });
        File.WriteAllText(Path.Combine(data, "HotKey.json"), hotKeys.ToString());
        using var again = StudioTests.Start(data);
        string restored = Marked(again);
        again.Send("click " + Window + "/Panel_left/toggles1", "click " + Window + "/Panel_display_role/toggles3",
            "click " + Window + "/Panel_display_role/Panel_VRM/scrollView/group/" + model, "wait 0.3");
        string chosen = Marked(again);
        Assert.Equal("1", chosen);
        Assert.Equal(chosen, restored);
        again.Send("click " + HotKeys + "/tgExpand", "click " + HotKeys + "/tgExpand", "click " + HotKeys + "/tgExpand");
        Assert.Equal("1", Marked(again));
        Assert.DoesNotContain("[Exception]", again.Output);
    }

    // M13: an expression saved in the editor, chosen in the created list, reaches the role's face though the tracked
    // face is neutral. An older expression, stored with fewer channels than the editor has sliders, is saved as a copy
    // and saved again with all of them. Leaving the open editor by the role tab asks first and keeps the expression tab on.
    [Fact]
    public void ASavedExpressionReachesTheFaceAndLeavingTheEditorAsksFirst()
    {
        string data = Directory.CreateTempSubdirectory("studio").FullName;
        File.WriteAllText(Path.Combine(data, "Expression.json"), "{\"createsExps\":[{\"id\":\"default\",\"name\":\"默认\",\"type\":\"Default\",\"expbs\":[{\"bss\":[]}]}," +
            "{\"id\":\"old\",\"name\":\"旧\",\"type\":\"Create\",\"expbs\":[{\"bss\":[{\"name\":\"browDown_L\",\"value\":0.5}]}]}]}");
        using var studio = StudioTests.Start(data);
        studio.Send("click " + Window + "/Panel_left/toggles5", "click " + Window + "/Panel_display_expression/tgs1",
            "click " + Created + "/btnCreate", "set " + Editor + "/slidersPanel/jawOpen/slider 0.35", "click " + Editor + "/btnSave");
        studio.Tree();
        string saved = (string)Saved(studio.Data, "Expression.json")["createsExps"][1]["id"];
        studio.Send("click " + Created + "/group/" + saved, "wait 0.3");
        Assert.Equal("Body [A25_jawOpen 35]", studio.Tree("zhangyuniang2(Clone)/Body").Trim());
        studio.Send("enter " + Created + "/group/old", "click " + Created + "/group/old/HoverMask/btnEdit",
            "set " + Editor + "/slidersPanel/jawOpen/slider 0.2", "click " + Editor + "/btnSaveAs");
        studio.Tree();
        JToken copy = Saved(data, "Expression.json")["createsExps"][1];
        Assert.Equal(("old(1)", 0.5f, 0.2f), ((string)copy["id"], (float)copy["expbs"][0]["bss"][0]["value"], (float)copy["expbs"][0]["bss"][24]["value"]));
        studio.Send("enter " + Created + "/group/old", "click " + Created + "/group/old/HoverMask/btnEdit",
            "set " + Editor + "/slidersPanel/jawOpen/slider 0.6", "click " + Editor + "/btnSave", "click UI_root/DoubleButtonBox/btnOk");
        studio.Tree();
        JToken old = Saved(data, "Expression.json")["createsExps"][3];
        Assert.Equal(("old", 53, 0.6f), ((string)old["id"], ((JArray)old["expbs"][0]["bss"]).Count, (float)old["expbs"][0]["bss"][24]["value"]));
        studio.Send("click " + Created + "/btnCreate", "click " + Window + "/Panel_left/toggles1");
        string window = studio.Tree(Window);
        Assert.Contains("toggles5 [on]\n", window);
        Assert.Contains("\n  Panel_display_editExp\n", window);
        Assert.DoesNotContain("Panel_display_role", window);
        Assert.Contains("textMsg [\"确定要取消创建表情吗？\"]", studio.Tree("UI_root/DoubleButtonBox"));
    }
}
