using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

// The window-wide masks: "mask" (mask_window) and "maskLoading" (mask_windowLoading), children of Panel_window.
public class PanelWindowMediator : Mediator
{
    public new const string NAME = "PanelWindowMediator";

    GameObject mask, maskLoading;

    public PanelWindowMediator(object viewComponent) : base(NAME, viewComponent)
    {
        mask = GetMask("mask");
        maskLoading = GetMask("maskLoading");
    }

    // Made if the prefab lacks it; the last sibling, so it covers the panels.
    GameObject GetMask(string name)
    {
        Transform wnd = ((GameObject)ViewComponent).transform;
        Transform t = wnd.Find(name);
        GameObject go = t ? t.gameObject : new GameObject(name, typeof(Image));
        go.transform.SetParent(wnd, false);
        go.transform.SetAsLastSibling();
        go.SetActive(false);
        return go;
    }

    public override void HandleNotification(INotification notification)
    {
        (notification.Name == "mask_window" ? mask : maskLoading).SetActive((bool)notification.Body);
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string> { "mask_window", "mask_windowLoading" };
    }
}
