/*
 * Shows or hides the record-expression panel in answer to the single "show_recordexp"
 * notification, whose body must be a bool.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections.Generic;
using UnityEngine;

public class PanelRecordExpMediator : Mediator
{
    public new const string NAME = "PanelRecordExpMediator";

    // 数据

    private PanelRecordExpView View;
    private int index_RightClick;

    public PanelRecordExpMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = (ViewComponent as GameObject).GetComponent<PanelRecordExpView>();
    }

    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == "show_recordexp")
        {
            View.gameObject.SetActive((bool)notification.Body);
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        // The one name listed must match the test in HandleNotification.
        var name = new List<string>
        {
            "show_recordexp",
        };
        return name;
    }

    public override void OnRegister()
    {

    }

    public override void OnRemove()
    {

    }
}
