using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

// The expression editor: an unfinished edit is not hidden but asked to exit (its cancel path hides it).
public class PanelEditExpMediator : Mediator
{
    public new const string NAME = "PanelEditExpMediator";

    PanelEditExpView View;

    public PanelEditExpMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelEditExpView>();
    }

    public override void HandleNotification(INotification notification)
    {
        if ((bool)notification.Body || View.completed)
            View.gameObject.SetActive((bool)notification.Body);
        else
        {
            // As the expression-mapping panel does, the left menu stays on the expression tab while it asks.
            SendNotification("set_left", 5);
            View.OnExitClick();
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string> { "show_editexp" };
    }
}
