/*
 * Connects the upload panel to PureMVC notifications. "show_create1" shows or hides the panel's
 * GameObject. "reset_create1" returns the upload controls to their idle state through
 * PanelCreate1View.UpLoadingReset.
 */
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

public class PanelCreate1Mediator: Mediator
{
    public new const string NAME = "PanelCreate1Mediator";

    PanelCreate1View View;

    public PanelCreate1Mediator(object viewComponent) : base(NAME, viewComponent)
    {

        View = ((GameObject)ViewComponent).GetComponent<PanelCreate1View>();
    }


    public override void HandleNotification(INotification notification)
    {
        if(notification.Name == "show_create1")
        {
            // The body must be a bool; any other type makes this cast throw.
            bool toShow = (bool)notification.Body;
            View.gameObject.SetActive(toShow);
        }
        else if(notification.Name == "reset_create1")
        {
            View.UpLoadingReset();
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string>
        {
            "show_create1",
            "reset_create1",
        };
    }

    public override void OnRegister()
    {
    }

    public override void OnRemove()
    {
    }
}
