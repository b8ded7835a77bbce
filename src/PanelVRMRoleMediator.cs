/*
 * Mediator that shows or hides the VRM role panel on show_VRMrole and reloads its toggles on
 * refresh_VRMrole. View is assigned only when a view component is passed to the constructor.
 */
using System.Collections;
using System.Collections.Generic;
using CdMsg;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class PanelVRMRoleMediator : Mediator
{
    public new const string NAME = "PanelVRMRoleMediator";

    PanelVRMRoleView View;
    public PanelVRMRoleMediator(object viewComponent) : base(NAME, viewComponent)
    {
        if(ViewComponent != null)
            View = ((GameObject)ViewComponent).GetComponent<PanelVRMRoleView>();
    }
    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == "show_VRMrole")
        {
            View.gameObject.SetActive((bool)notification.Body);
        } 
        else if(notification.Name == "refresh_VRMrole")
        {
            View.LoadToggles();
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string> { "show_VRMrole", "refresh_VRMrole" };
    }

    public override void OnRegister()
    {
    }

    public override void OnRemove()
    {
    }

}
