/*
 * PureMVC mediator that shows, hides and resets the role setting view in response to
 * "show_roleSetting" and "reset_roleSetting". The constructor expects the view component to be a
 * GameObject that carries a PanelRoleSettingView, and it marks that view completed.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PanelRoleSettingMediator : Mediator
{
    public new const string NAME = "PanelRoleSettingMediator";
    new PanelRoleSettingView View;
    PlayerDataProxy playerData;

    public PanelRoleSettingMediator(System.Object viewComponent) : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelRoleSettingView>();
        View.completed = true;
    }

    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == "show_roleSetting")
        {
            // The body must be a boxed bool; a null body or any other type throws here.
            if ((bool)notification.Body)
            {
                View.gameObject.SetActive(true);
            }
            else
            {
                // An unfinished view is not simply hidden: the left side is set to 3 and the
                // view's exit handler runs instead.
                if (View.completed)
                {
                    View.gameObject.SetActive(false);
                }
                else
                {
                    Facade.Instance.SendNotification("set_left", 3);
                    View.OnExitClick();
                }
            }
        }
        else if (notification.Name == "reset_roleSetting")
        {
            View.ResetView();
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string>()
        {
            "show_roleSetting",
            "reset_roleSetting"
        };
    }

    public override void OnRegister()
    {
    }

    public override void OnRemove()
    {
    }
}
