/*
 * Connects a PanelCustomRoleView found on the given GameObject to PureMVC notifications.
 * "show_customrole" shows or hides the panel, and "refresh_customrole" reloads its toggles, which
 * are also loaded once when the mediator is constructed.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections.Generic;
using UnityEngine;

public class PanelCustomRoleMediator : Mediator
{
	public new const string NAME = "PanelCustomRoleMediator";
	private PanelCustomRoleView View;

	public PanelCustomRoleMediator(object viewComponent) : base("PanelCustomRoleMediator", viewComponent)
	{
        if (this.ViewComponent != null)
        {
            View = (this.ViewComponent as GameObject).GetComponent<PanelCustomRoleView>();
        }
        View.LoadToggles();
    }

    public override void HandleNotification(INotification notification)
	{
        if (notification.Name == "show_customrole")
        {
            // The notification body must be a boxed bool, or this cast throws.
            View.gameObject.SetActive((bool)notification.Body);
        }
        else if(notification.Name == "refresh_customrole")
        {
            View.LoadToggles();
        }
	}

	public override IList<string> ListNotificationInterests()
	{
        return new List<string>
        {
            "show_customrole",
            "refresh_customrole"
        };
	}

	public override void OnRegister()
	{
	}

	public override void OnRemove()
	{
	}
}
