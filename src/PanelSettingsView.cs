/*
 * Each dropdown change sends the selected option's text as integer parameters to AppMain in the
 * other process.
 */
using CdMsg;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

// Anti-aliasing, frame rate and window size of the View, read from the chosen option's text ("4", "60", "1280x720").
public class PanelSettingsView : MonoBehaviour
{
    public Dropdown dpQuality;
    public Dropdown dpFps;
    public Dropdown dpResolution;
    public Button btnClose;

    void Start()
    {
        dpQuality.onValueChanged.AddListener(i => Call("QualitySetting", dpQuality.options[i].text));
        dpFps.onValueChanged.AddListener(i => Call("FpsSetting", dpFps.options[i].text));
        // "1280x720" splits into "1280" and "720", two parameters; a label without x gives just
        // one.
        dpResolution.onValueChanged.AddListener(i => Call("ResolutionSetting", dpResolution.options[i].text.Split('x')));
        btnClose.onClick.AddListener(() => Facade.Instance.SendNotification("show_setting", false));
    }

    static void Call(string method, params string[] ints)
    {
        // Trim drops spaces, so "1280 x 720" still yields "1280" and "720".
        var ps = System.Array.ConvertAll(ints, s => new FunParam { IntValue = s.Trim() });
        ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain", className = "AppMain", MethodName = method, parameters = ps });
    }
}
