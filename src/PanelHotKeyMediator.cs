using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

// Drives PanelHotKeyView: shows it, reloads its slots after a drop, and marks the slots the new role cannot use.
public class PanelHotKeyMediator : Mediator
{
    public new const string NAME = "PanelHotKeyMediator";

    PanelHotKeyView View;

    public PanelHotKeyMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelHotKeyView>();
    }

    public override void HandleNotification(INotification notification)
    {
        switch (notification.Name)
        {
            case "show_hotkey":
                View.gameObject.SetActive((bool)notification.Body);
                break;
            case "refresh_hotkey":
                // Only the shown half is reloaded: the buttons while collapsed, the editor rows while setting.
                if (AppMain.HotKeyData.isSetting)
                {
                    View.LoadHotKeySetting();
                }
                else
                {
                    View.LoadHotKeyBtns();
                }
                View.RefreshHotKeyUseless();
                break;
            case "switch_role":
                // "<RoleType>:<id>"
                string body = (string)notification.Body;
                int i = body.IndexOf(':');
                View.OnSwitchRole(body.Substring(0, i), body.Substring(i + 1));
                break;
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string> { "show_hotkey", "refresh_hotkey", "switch_role" };
    }
}
