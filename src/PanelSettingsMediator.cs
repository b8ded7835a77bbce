/*
 * Registers under NAME, caches the PanelSettingsView on the wrapped GameObject, and sets it active
 * from the boolean body of show_setting; the view's close button sends show_setting false back
 * through here.
 */
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

// The settings panel (Panel_Setting): shown by show_setting from the left menu's settings button.
public class PanelSettingsMediator : Mediator
{
    public new const string NAME = "PanelSettingsMediator";

    PanelSettingsView View;

    public PanelSettingsMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelSettingsView>();
    }

    public override void HandleNotification(INotification notification)
    {
        View.gameObject.SetActive((bool)notification.Body);
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string> { "show_setting" };
    }
}
