/*
 * Controls the create panel through the "show_create" notification and registers mediators for its
 * two child panels. The upload panel and the role-setting panel are found by name under the view,
 * so they are registered as soon as this mediator is built. Hiding the panel is held back while
 * role setting is unfinished: the left menu is set instead and the setting view's exit flow runs.
 * Otherwise the hotkey display is toggled to the opposite of the panel's visibility.
 */
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

public class PanelCreateMediator: Mediator
{
    public new const string NAME = "PanelCreateMediator";

    PanelCreateView View;
    PlayerDataProxy playerData;

    public PanelCreateMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelCreateView>();

        playerData = Facade.RetrieveProxy(PlayerDataProxy.NAME) as PlayerDataProxy;

        // The child panels must exist under the view with these exact names; their mediators
        // handle notifications only after this registration.
        GameObject panel1 = GameObjectUtility.Instance.FindGameObjectInChildren(View.gameObject, "Panel_display_create1", true);
        Facade.RegisterMediator(new PanelCreate1Mediator(panel1));

        GameObject panel2 = GameObjectUtility.Instance.FindGameObjectInChildren(View.gameObject, "Panel_display_roleSetting", false);
        Facade.RegisterMediator(new PanelRoleSettingMediator(panel2));
    }


    public override void HandleNotification(INotification notification)
    {
        if(notification.Name == "show_create")
        {
            bool toShow = (bool)notification.Body;
            // An unfinished role setting blocks the hide: set_left 3 is sent, OnExitClick runs,
            // and the panel stays active.
            if (!toShow)
            {
                if (View.viewSetting.completed)
                {
                    View.viewSetting.gameObject.SetActive(false);
                }
                else
                {
                    this.SendNotification("set_left", 3);
                    View.viewSetting.OnExitClick();
                    return;
                }
            }
            View.gameObject.SetActive(toShow);
            // Hotkeys show exactly while this panel is hidden.
            this.SendNotification("show_hotkey", !toShow);
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string>
        {
            "show_create",
        };
    }

    public override void OnRegister()
    {
    }

    public override void OnRemove()
    {
    }
}
