/*
 * Registers under NAME, caches the PanelSceneView on the wrapped GameObject, and sets it active
 * from the boolean body of show_scene; the first enable runs the view's Start, which marks the
 * saved scene's toggle.
 */
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

// The scene panel: shown and hidden by show_scene.
public class PanelSceneMediator : Mediator
{
    public new const string NAME = "PanelSceneMediator";

    PanelSceneView View;

    public PanelSceneMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelSceneView>();
    }

    public override void HandleNotification(INotification notification)
    {
        View.gameObject.SetActive((bool)notification.Body);
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string> { "show_scene" };
    }
}
