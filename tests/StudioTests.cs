using System;
using System.Buffers.Binary;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using Xunit;

/// <summary>The avatar studio in one program (AppMain.IsSplit off), started as the launcher starts the Menu.</summary>
public class StudioTests : IClassFixture<SignInServer>
{
    const string Window = "UI_root/Panel_window";
    static readonly string[] Panels = { "Panel_display_faceCapture", "Panel_display_role", "Panel_display_scene", "Panel_display_create",
        "Panel_display_action", "Panel_display_expression", "Panel_display_screenShot", "Panel_display_mcn" };

    internal static Studio Start(string data = null)
    {
        var studio = new Studio("FentaRoVirtualSingle/FentaRoVirtualSingle", data, "true");
        studio.WaitFor("[Log] Start up.");
        return studio;
    }

    // A program started with a setting of a stand-in (the webcam's, the face tracker's) in its environment.
    internal static Studio StartWith(string setting, string value, string data = null)
    {
        Environment.SetEnvironmentVariable(setting, value);
        try { return Start(data); }
        finally { Environment.SetEnvironmentVariable(setting, null); }
    }

    // M1: only a first argument `true` opens the main scene.
    [Fact]
    public void LoadingGateNeedsTheLoginArgument()
    {
        using (var menu = new Studio("FentaRoVirtualMenu/FentaRoVirtualMenu"))
            Assert.Contains("text [\"请登录后使用此软件!\"]", menu.Tree("Loading"));
        using var view = new Studio("FentaRoVirtualView/FentaRoVirtualView");
        using (var menu = new Studio("FentaRoVirtualMenu/FentaRoVirtualMenu", view.Data, "true"))
            Assert.Contains("  Panel_left", menu.Tree(Window));
    }

    // M2: start-up builds the UI, loads the roles and data and checks the app version.
    [Fact]
    public void StartUpBuildsTheUiAndLoadsTheRoles()
    {
        using var studio = Start();
        studio.WaitFor("[Log] App version 1.0.0 is up to date");
        Assert.Contains("  Panel_display_faceCapture", studio.Tree(Window));
        studio.Send("click " + Window + "/Panel_left/toggles1");
        string roles = studio.Tree(Window + "/Panel_display_role/Panel_DefaultRole");
        foreach (string name in new[] { "波兔", "妹抖酱", "章鱼娘", "兄贵护士", "大小姐" }) Assert.Contains("[\"" + name + "\"]", roles);
        Assert.Contains("zhangyuniang2(Clone)", studio.Tree());
    }

    // M3: each tab shows its own panel and hides the others; the settings button shows the settings panel.
    [Fact]
    public void LeftMenuTabsShowTheirPanels()
    {
        using var studio = Start();
        for (int i = Panels.Length - 1; i >= 0; i--)
        {
            studio.Send("click " + Window + "/Panel_left/toggles" + i);
            string window = studio.Tree(Window);
            Assert.All(Panels, p => Assert.Equal(p == Panels[i], window.Contains("\n  " + p + "\n")));
        }
        studio.Send("click " + Window + "/Panel_left/btnSetting");
        Assert.Contains("\n  Panel_Setting\n", studio.Tree(Window));
    }

    // M17: the scene panel switches the backdrop; the screenshot panel writes a picture.
    [Fact]
    public void SceneAndScreenshotPanelsDoTheirWork()
    {
        using var studio = Start();
        studio.Send("click " + Window + "/Panel_left/toggles2", "click " + Window + "/Panel_display_scene/toggles1");
        string scenes = studio.Tree("Single/Scenes");
        Assert.Contains("scene1", scenes);
        Assert.DoesNotContain("scene0", scenes);
        studio.Send("click " + Window + "/Panel_left/btnSetting", "set " + Window + "/Panel_Setting/dpResolution 1");
        studio.Send("click " + Window + "/Panel_left/toggles6", "click " + Window + "/Panel_display_screenShot/btnScreenShot");
        studio.Tree();
        byte[] png = File.ReadAllBytes(Assert.Single(Directory.GetFiles(Path.Combine(studio.Data, "ScreenShot"), "*.png")));
        Assert.Equal((1920, 1080), (BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20))));
    }

    // M19: a signed-in user's brief-list request carries its id; TestDownload unzips the resource under Update/<id>,
    // copies the cover picture as the icon and records the checksum.
    [Fact]
    public void MaterialDownloadUnzipsCopiesTheIconAndRecords()
    {
        string data = Directory.CreateTempSubdirectory("studio").FullName;
        File.WriteAllText(Path.Combine(data, "User.json"), Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"user\":{\"id\":\"7\",\"name\":\"老用户\"}}")));
        using var studio = Start(data);
        studio.WaitFor("params:authorId=7&");
        studio.WaitFor("material id:52161,checksum:");
        studio.Send("wait 1", "context Single/AppManager TestDownload", "wait 3");
        studio.Tree();
        string update = Path.Combine(data, "Material/Update/52161"), zip = Path.Combine(data, "Material/Download/res_52161_v1.zip");
        Assert.True(File.Exists(Path.Combine(update, "config.json")));
        Assert.Equal("\x89PNG", Encoding.Latin1.GetString(File.ReadAllBytes(Path.Combine(update, "Icon_52161.png")), 0, 4));
        string md5 = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(zip))).ToLowerInvariant();
        Assert.Contains("\"checksum\": \"" + md5 + "\"", File.ReadAllText(Path.Combine(data, "MaterialDB.json")));
    }

    // M19: a download that cannot succeed ends: a resource whose file no longer matches its digest is fetched once
    // from each source and not unzipped; without the service the detail request fails and the download ends without
    // an exception.
    [Fact]
    public void MaterialDownloadThatFailsEnds()
    {
        string served = Path.Combine(Path.GetDirectoryName(SignInServer.Log), "data/material/res_52161_v1.zip");
        byte[] good = File.ReadAllBytes(served);
        File.WriteAllBytes(served, good.Concat(new byte[] { 0 }).ToArray());
        try
        {
            foreach (bool serverUp in new[] { true, false })
            {
                string data = Directory.CreateTempSubdirectory("studio").FullName;
                using var studio = Start(data);
                studio.WaitFor("material id:52161,checksum:");
                if (!serverUp) SignInServer.Stop();
                studio.Send("wait 1", "context Single/AppManager TestDownload", "wait 3");
                studio.Tree();
                string output = studio.Output;
                Assert.Equal(serverUp ? 2 : 0, output.Split('\n').Count(l => l.StartsWith("[Log] DownloadFilesState url:") && l.Contains("res_52161")));
                Assert.DoesNotContain("NullReferenceException", output);
                Assert.False(File.Exists(Path.Combine(data, "Material/Update/52161/config.json")));
            }
        }
        finally
        {
            File.WriteAllBytes(served, good);
            new SignInServer();
        }
    }

    // M18: quitting saves the scene cache; the next start restores the role.
    [Fact]
    public void QuitSavesTheSceneAndTheNextStartRestoresIt()
    {
        string data;
        using (var studio = Start())
        {
            data = studio.Data;
            studio.Send("click " + Window + "/Panel_left/toggles1", "click " + Window + "/Panel_display_role/Panel_DefaultRole/scrollView/group/CustomToggle#3");
            Assert.Contains("xionggui2(Clone)", studio.Tree());
            studio.Send("quit");
            Assert.True(studio.Exited(10));
        }
        Assert.Contains("\"roleIndex\": \"3\"", File.ReadAllText(Path.Combine(data, "Scene.json")));
        using (var again = Start(data))
            Assert.Contains("xionggui2(Clone)", again.Tree());
    }
}
