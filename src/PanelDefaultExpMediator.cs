/*
 * Registers under NAME and shows or hides the wrapped GameObject itself from the boolean body of
 * show_defaultexp; it looks up no view component, so any GameObject works.
 */
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

// The default-expression tab (Default_Panel): shown and hidden by show_defaultexp.
public class PanelDefaultExpMediator : Mediator
{
    public new const string NAME = "PanelDefaultExpMediator";

    public PanelDefaultExpMediator(object viewComponent) : base(NAME, viewComponent)
    {
    }

    public override void HandleNotification(INotification notification)
    {
        ((GameObject)ViewComponent).SetActive((bool)notification.Body);
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string> { "show_defaultexp" };
    }
}
