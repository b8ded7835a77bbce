/*
 * Registers under NAME, caches the PanelCreateExpView found on the wrapped GameObject, and sets
 * that object active from the boolean body of each show_createexp; every enable makes the view
 * rebuild its rows.
 */
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

// The created-expression tab (Create_Panel): shown and hidden by show_createexp.
public class PanelCreateExpMediator : Mediator
{
    public new const string NAME = "PanelCreateExpMediator";

    PanelCreateExpView View;

    public PanelCreateExpMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelCreateExpView>();
    }

    public override void HandleNotification(INotification notification)
    {
        View.gameObject.SetActive((bool)notification.Body);
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string> { "show_createexp" };
    }
}
