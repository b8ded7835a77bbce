using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>The sign-in stand-in server, started once for the tests that need it.</summary>
public sealed class SignInServer
{
    public const string Log = "/tmp/studio-server/server.log";

    public SignInServer()
    {
        var run = Process.Start(new ProcessStartInfo("bash", Path.Combine(Studio.Root, "stubs/Server/run")) { RedirectStandardOutput = true });
        run.StandardOutput.ReadToEnd();
        run.WaitForExit();
        Assert.Equal(0, run.ExitCode);
    }

    /// <summary>Stops the service, as a lost network would; a new SignInServer starts it again.</summary>
    public static void Stop() => Process.Start("pkill", "-f studio-server/build/bin/Server").WaitForExit();

    /// <summary>The code the service sent to the phone number (the user reads it from the SMS).</summary>
    public static string SentCode(string mobile)
    {
        var codes = Regex.Matches(File.ReadAllText(Log), "mobile " + mobile + " type 6 code (\\d{6})");
        Assert.NotEmpty(codes);
        return codes[codes.Count - 1].Groups[1].Value;
    }
}

public class LauncherTests : IClassFixture<SignInServer>, IDisposable
{
    // The launcher quits at once while the View and the Menu run; a sign-in starts them.
    public LauncherTests() { Studio.StopPrograms(); }

    public void Dispose() { Studio.StopPrograms(); }

    static JObject StoredUser(string data)
    {
        string text = File.ReadAllText(Path.Combine(data, "User.json"));
        return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(text)))["user"] as JObject;
    }

    // L1: a number that is not 11 digits is refused; the code is requested for the number and the button counts down.
    [Fact]
    public void GetCodeSendsTheNumberAndCountsDown()
    {
        using var launcher = new Studio("FentaRoVirtual");
        launcher.Send("set Launcher/objVerCode/inputAccount 1391111222", "click Launcher/objVerCode/btnGetVerCode");
        string tree = launcher.Tree("Launcher/objVerCode");
        Assert.Contains("inputAccount [input \"1391111222\"]", tree);
        Assert.Contains("textError [\"请输入正确的手机号\"]", tree);
        launcher.Send("set Launcher/objVerCode/inputAccount 13911112222", "click Launcher/objVerCode/btnGetVerCode", "wait 1.2");
        Assert.Matches("btnGetVerCode\\n\\s+Text \\[\"已发送 \\(5\\ds\\)\"\\]", launcher.Tree("Launcher/objVerCode"));
        SignInServer.SentCode("13911112222");
    }

    // L2: a code that is not 6 digits is refused before any request; the sent code signs in and stores the user.
    [Fact]
    public void SmsLoginStoresTheUserAndShowsTheStartUpPanel()
    {
        using var launcher = new Studio("FentaRoVirtual");
        launcher.Send("set Launcher/objVerCode/inputAccount 13933334444", "click Launcher/objVerCode/btnGetVerCode");
        launcher.Tree("Launcher/objVerCode/textError");
        int logins = Regex.Matches(File.ReadAllText(SignInServer.Log), "mobileCode").Count;
        launcher.Send("set Launcher/objVerCode/inputVer1 12345", "click Launcher/objVerCode/btnLogin");
        Assert.Contains("[\"请正确输入验证码\"]", launcher.Tree("Launcher/objVerCode/textError"));
        Assert.Equal(logins, Regex.Matches(File.ReadAllText(SignInServer.Log), "mobileCode").Count);
        launcher.Send("set Launcher/objVerCode/inputVer1 " + SignInServer.SentCode("13933334444"), "click Launcher/objVerCode/btnLogin", "wait 0.8");
        string tree = launcher.Tree("Launcher/objStartUp");
        JObject user = StoredUser(launcher.Data);
        Assert.Equal("13933334444", (string)user["account"]);
        Assert.Contains("textUserName [\"" + (string)user["name"] + "\"]", tree);
        Assert.Contains("imgAvatar [sprite ", tree);
    }

    // L3: the QR code is shown and nobody is signed in until the phone scans and accepts it; then the phone's user
    // is stored.
    [Fact]
    public void QrLoginWaitsForThePhone()
    {
        using var launcher = new Studio("FentaRoVirtual");
        int tokens = Regex.Matches(File.ReadAllText(SignInServer.Log), " token ").Count;
        launcher.Send("click Launcher/objVerCode/btnSwitch", "wait 2");
        Assert.Contains("imgQR [sprite ", launcher.Tree("Launcher/objQRCode"));
        Assert.False(File.Exists(Path.Combine(launcher.Data, "User.json")));
        var sent = Regex.Matches(File.ReadAllText(SignInServer.Log), " token (\\w+)");
        Assert.Equal(tokens + 1, sent.Count);
        string token = sent[sent.Count - 1].Groups[1].Value;
        using var phone = new HttpClient();
        Assert.Contains("\"result\":0", Phone(phone, "scan", "qrLoginToken=" + token));
        Assert.Contains("\"result\":0", Phone(phone, "accept", "qrLoginToken=" + token + "&mobile=13977778888"));
        launcher.WaitFor("[Log] Accept result:received");
        string tree = launcher.Tree("Launcher/objStartUp");
        JObject user = StoredUser(launcher.Data);
        Assert.Equal("用户8888", (string)user["name"]);
        Assert.Contains("textUserName [\"用户8888\"]", tree);
    }

    // L3: without the service the QR panel shows the error on its retry button, and a retry that fails again keeps it.
    [Fact]
    public void QrErrorStaysOnTheRetryButton()
    {
        SignInServer.Stop();
        try
        {
            using var launcher = new Studio("FentaRoVirtual");
            launcher.Send("click Launcher/objVerCode/btnSwitch");
            Assert.Matches("btnQRError\\n\\s+Text \\[\"出错了,请检查网络环境\"\\]", launcher.Tree("Launcher/objQRCode"));
            launcher.Send("click Launcher/objQRCode/btnQRError");
            Assert.Matches("btnQRError\\n\\s+Text \\[\"出错了,请检查网络环境\"\\]", launcher.Tree("Launcher/objQRCode"));
        }
        finally { new SignInServer(); }
    }

    static string Phone(HttpClient phone, string step, string form) =>
        phone.PostAsync("https://scan.login.example/rest/pc-direct/qr/phone/" + step,
            new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;

    // L4: the SMS panel's switch shows the QR panel, and its back button the SMS panel; the agreement page opens.
    [Fact]
    public void SwitchBetweenPanelsAndOpenTheAgreement()
    {
        using var launcher = new Studio("FentaRoVirtual");
        Assert.Contains("  objVerCode", launcher.Tree("Launcher"));
        launcher.Send("click Launcher/objVerCode/btnSwitch", "wait 0.5");
        string tree = launcher.Tree("Launcher");
        Assert.DoesNotContain("objVerCode", tree);
        Assert.Contains("  objQRCode", tree);
        launcher.Send("click Launcher/objQRCode/btnBackVer", "click Launcher/objVerCode/btnProtocol");
        Assert.DoesNotContain("objQRCode", launcher.Tree("Launcher"));
        launcher.WaitFor("[Browser] https://www.portal.example/info/#page=agreement");
    }

    // L5: a stored user with auto login goes straight to the start-up panel, which starts the View and the
    // Menu (they connect) and quits after 2 s; with both running, the launcher quits at once.
    [Fact]
    public void StoredUserStartsTheStudio()
    {
        string data = Directory.CreateTempSubdirectory("studio").FullName;
        var user = new JObject { ["user"] = new JObject { ["account"] = "13955556666", ["id"] = "7", ["name"] = "老用户", ["avatar"] = "http://127.0.0.1:8090/avatar/7.png", ["auto"] = true } };
        File.WriteAllText(Path.Combine(data, "User.json"), Convert.ToBase64String(Encoding.UTF8.GetBytes(user.ToString())));
        using (var launcher = new Studio("FentaRoVirtual", data))
        {
            Assert.Contains("textUserName [\"老用户\"]", launcher.Tree("Launcher/objStartUp"));
            Assert.True(launcher.Exited(5));
            // The two programs share the launcher's output; the Menu's start-up call runs in the View.
            launcher.WaitFor("[Log] Start up.");
        }
        Assert.NotEmpty(Process.GetProcessesByName("FentaRoVirtualView"));
        Assert.NotEmpty(Process.GetProcessesByName("FentaRoVirtualMenu"));
        using (var again = new Studio("FentaRoVirtual", data))
            Assert.True(again.Exited(2));
    }
}
