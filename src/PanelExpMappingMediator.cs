/*
 * Mediator that shows or hides the expression-mapping panel on "show_ExpMapping". A true body
 * shows it. A false body hides it only when the view reports its edit as completed; otherwise it
 * asks the view to prompt the user.
 */
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class PanelExpMappingMediator:Mediator
{
    public new const string NAME = "PanelExpMappingMediator";
    
    private PanelExpMappingView View;

    public PanelExpMappingMediator(object viewComponent)
        : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelExpMappingView>();
        // Starts as completed, so a hide request before the panel is first enabled just hides it.
        // The view's Init clears this flag on each OnEnable.
        View.completed = true;
    }

    public override void HandleNotification(INotification notification)
    {
        switch (notification.Name)
        {
            case "show_ExpMapping":
                {
                    if ((bool)notification.Body)
                    {
                        View.gameObject.SetActive(true);
                    }
                    else
                    {
                        if (View.completed)
                        {
                            View.gameObject.SetActive(false);
                        }
                        else
                        {
                            // An unfinished edit is not dropped: the left panel is set back to 1,
                            // and the view shows its continue or save-and-exit prompt instead of
                            // closing.
                            SendNotification("set_left", 1);
                            View.OnBtnExitClick(true);
                        }
                    }
                }
                break;
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        var res = new List<string>();
        res.Add("show_ExpMapping");
        return res;
    }

    public override void OnRegister()
    {
        
    }

    public override void OnRemove()
    {
        
    }

}
