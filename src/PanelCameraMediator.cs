/*
 * A PureMVC mediator that shows or hides the camera panel's GameObject when a "show_camera"
 * notification arrives. A bool body sets visibility directly, and any other or missing body hides
 * the panel.
 */
using PureMVC.Interfaces;
using System.Collections.Generic;
using UnityEngine;
using PureMVC.Patterns;

/// <summary>PanelCameraMediator for the mediator, which is passed for each
/// http://docs.puremvc.org/tools/ref/class_pure_m_v_c_1_1_patterns_1_1_mediator.html
/// </summary>
public class PanelCameraMediator : Mediator
{
    /// <summary>NAME for
    /// http://docs.puremvc.org/tools/ref/class_pure_m_v_c_1_1_interfaces_1_1_i_notif.html
    /// </summary>
    public new const string NAME = "PanelCameraMediator";
    /// <summary>View for passing PanelCameraView
    /// </summary>
    private PanelCameraView View;
    /// <summary>Constructor
    /// </summary>
    public PanelCameraMediator(object viewComponent) : base(NAME, viewComponent)
    {
        // The view component must be a GameObject carrying PanelCameraView.
        View = (ViewComponent as GameObject).GetComponent<PanelCameraView>();
        Debug.Log("panel mediator");

    }

    /// <summary>HandleNotification
    /// </summary>
    public override void HandleNotification(INotification notification)
    {
        string name = notification.Name;
        switch (name)
        {
            case "show_camera":
                {
                    // A null or non-bool body falls through to hiding the panel instead of
                    // throwing on the cast.
                    if (notification.Body is bool)
                    {
                        bool isShow = (bool)notification.Body;
                        View.gameObject.SetActive(isShow);
                    } else
                    {
                        View.gameObject.SetActive(false);
                    }
                }
                break;

        }
    }

    /// <summary>ListNotificationInterests
    /// </summary>
    public override IList<string> ListNotificationInterests()
    {
        // "show_camera" is the only notification this mediator reacts to.
        return new List<string> {
            "show_camera"
        };
    }

    /// <summary>OnRegister
    /// </summary>
    public override void OnRegister()
    {
    }

    /// <summary>OnRemove
    /// </summary>
    public override void OnRemove()
    {
        
    }

}
