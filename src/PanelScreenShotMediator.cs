/*
 * Registers under NAME and caches the PanelScreenShotView from the wrapped GameObject.
 * show_screenShot sets the panel active from its boolean body; the only other listed name,
 * enable_record, makes btnRecord clickable again after the view disabled it on stop.
 */
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

// The screenshot panel: show_screenShot shows it; enable_record (AppMain.EnableScreenRecord) frees the record button again.
public class PanelScreenShotMediator : Mediator
{
    public new const string NAME = "PanelScreenShotMediator";

    PanelScreenShotView View;

    public PanelScreenShotMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelScreenShotView>();
    }

    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == "show_screenShot")
            View.gameObject.SetActive((bool)notification.Body);
        else
            View.btnRecord.interactable = true;
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string> { "show_screenShot", "enable_record" };
    }
}
