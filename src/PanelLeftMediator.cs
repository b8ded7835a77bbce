/*
 * PureMVC mediator for the left navigation bar. Each toggle is wired to OnValueChanged with its
 * array position, and the settings button sends show_setting. When a tab turns on, it may log a BI
 * event and then broadcasts the show_* notifications, so that only the matching panel receives
 * true. It also handles set_left, which selects a tab, and enable_left, which toggles a blocking
 * mask.
 */
using System.Collections;
using System.Collections.Generic;
using CdMsg;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class PanelLeftMediator : Mediator
{
    public new const string NAME = "PanelLeftMediator";

    PanelLeftView View;
    private PlayerDataProxy playerData;

    public PanelLeftMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelLeftView>();
        playerData = Facade.RetrieveProxy(PlayerDataProxy.NAME) as PlayerDataProxy;

        int i = 0;
        foreach (var item in View.toggles)
        {
            // tempI is a fresh copy for each pass, so every delegate keeps its own index instead
            // of the shared i, which ends at toggles.Length.
            int tempI = i;
            item.onValueChanged.AddListener(delegate (bool isOn) { OnValueChanged(tempI, isOn); });
            i++;
        }
        View.btnSetting.onClick.AddListener(onSetting);

        SendNotification("show_facecapture");

        // The staging label is visible only while HttpHelper.IsPsdEnvStaging is true.
        View.text_staging.gameObject.SetActive(HttpHelper.IsPsdEnvStaging);
    }
    void OnValueChanged(int index, bool b)
    {
        // Only turn-on events broadcast; turn-off events do nothing here.
        if (b)
        {
            if (index == 2)
            {
                BI.BILog.Instance().LogEvent_SHOW_SCENE_UPLOAD_BUTTON();
            }
            else if (index == 3)
            {
                BI.BILog.Instance().LogEvent_SHOW_PSD_UPLOAD_BUTTON();
            }
            // For example, index 3 sends true to show_create and show_create1 and false to the
            // others, while show_ExpMapping and show_editexp always get false.
            SendNotification("show_facecapture", (index == 0) && b);
            SendNotification("show_role", (index == 1) && b);
            SendNotification("show_scene", (index == 2) && b);
            SendNotification("show_action", (index == 4) && b);         
            SendNotification("show_expression", (index == 5) && b);
            SendNotification("show_screenShot", (index == 6) && b);
            SendNotification("show_mcn", (index == 7) && b);

            SendNotification("show_create", (index == 3) && b);
            SendNotification("show_create1", (index == 3) && b);
            SendNotification("show_ExpMapping", false);
            SendNotification("show_editexp", false);
        }
    }
    void onSetting()
    {
        SendNotification("show_setting", true);
    }

    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == "set_left")
        {
            // The body must be an int within toggles; setting isOn raises OnValueChanged when the
            // value changes.
            int index = (int)notification.Body;
            View.toggles[index].isOn = true;
        }
        else if (notification.Name == "enable_left")
        {
            // A true body hides the mask, and a false body shows it.
            View.mask.gameObject.SetActive(!(bool)notification.Body);
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string> { "set_left", "enable_left" };
    }

    public override void OnRegister()
    {
    }

    public override void OnRemove()
    {
    }

}
