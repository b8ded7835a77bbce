/*
 * Registers under NAME and sets the wrapped GameObject active from the boolean body of show_mcn; a
 * body that is not a bool makes the cast throw.
 */
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

// The virtual-anchor (MCN) panel: shown and hidden by show_mcn.
public class PanelMcnMediator : Mediator
{
    public new const string NAME = "PanelMcnMediator";

    public PanelMcnMediator(object viewComponent) : base(NAME, viewComponent)
    {
    }

    public override void HandleNotification(INotification notification)
    {
        ((GameObject)ViewComponent).SetActive((bool)notification.Body);
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string> { "show_mcn" };
    }
}
