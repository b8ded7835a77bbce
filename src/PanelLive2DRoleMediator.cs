/*
 * Ties PanelLive2DRoleView to PureMVC. "show_live2Drole" shows or hides the view's GameObject
 * according to the bool body, and "refresh_live2Drole" makes the view rebuild its list through
 * LoadToggles.
 */
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using AppMain;

public class PanelLive2DRoleMediator : Mediator
{
    public new const string NAME = "PanelLive2DRoleMediator";

    PanelLive2DRoleView View;

    public PanelLive2DRoleMediator(object viewComponent) : base(NAME, viewComponent)
    {
        // The GameObject passed at registration must carry a PanelLive2DRoleView, or View stays
        // null and both notifications fail.
        View = ((GameObject)ViewComponent).GetComponent<PanelLive2DRoleView>();
    }

    public override void HandleNotification(INotification notification)
    {
        switch (notification.Name)
        {
            case "show_live2Drole":
                View.gameObject.SetActive((bool)notification.Body);
                break;
            case "refresh_live2Drole":
                View.LoadToggles();
                break;
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string> {
                "show_live2Drole",
                "refresh_live2Drole"
        };
    }

    public override void OnRegister()
    {
    }

    public override void OnRemove()
    {
    }
}
