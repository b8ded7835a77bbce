/*
 * Ties PanelDefaultRoleView to PureMVC notifications. The constructor fetches the view from the
 * GameObject it is given, and a "show_defautrole" notification shows or hides it.
 */
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using AppMain;

public class PanelDefaultRoleMediator : Mediator
{
    public new const string NAME = "PanelDefaultRoleMediator";

    PanelDefaultRoleView View;
    PlayerDataProxy playerData;

    public PanelDefaultRoleMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelDefaultRoleView>();
    }

    public override void HandleNotification(INotification notification)
    {
        switch (notification.Name)
        {
            case "show_defautrole":
                // The body must be a bool, or the cast throws.
                View.gameObject.SetActive((bool)notification.Body);
                break;
        }
    }

    /// <summary>
    /// Only names listed here reach HandleNotification, so they must match the sender's spelling
    /// exactly.
    /// </summary>
    public override IList<string> ListNotificationInterests()
    {
        return new List<string> {
                "show_defautrole"
        };
    }

    public override void OnRegister()
    {
    }

    public override void OnRemove()
    {
    }
}
