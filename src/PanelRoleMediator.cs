/*
 * Mediator for the role panel. At construction it picks the startup role, wires the tab toggles,
 * and registers mediators for the four child panels it finds by name. Tab changes broadcast one
 * show_* notification per child panel, with true only for the tab's index, and log the switch from
 * the previous tab. It also handles show_role, which shows or hides the whole panel, and set_role,
 * which selects a tab.
 */
using System.Collections;
using System.Collections.Generic;
using CdMsg;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class PanelRoleMediator : Mediator
{
    public new const string NAME = "PanelRoleMediator";

    PanelRoleView View;
    private PlayerDataProxy playerData;

    private int lastToggleOnIndex = -1;
    public PanelRoleMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelRoleView>();
        playerData = Facade.RetrieveProxy(PlayerDataProxy.NAME) as PlayerDataProxy;

        // Runs before the toggle listeners are added, so switch_role is sent without any tab
        // event.
        InitDefaultRole();

        int i = 0;
        foreach (var item in View.toggles)
        {
            int tempI = i;
            item.onValueChanged.AddListener(delegate (bool isOn) { OnValueChanged(tempI, isOn); });
            i++;
        }

        // Each child object must carry these exact names for its mediator to get the right view.
        var panelDefaultRole = GameObjectUtility.Instance.FindGameObjectInChildren(View.gameObject, "Panel_DefaultRole", false);
        Facade.RegisterMediator(new PanelDefaultRoleMediator(panelDefaultRole));
        var panelLive2DRole = GameObjectUtility.Instance.FindGameObjectInChildren(View.gameObject, "Panel_Live2D", false);
        Facade.RegisterMediator(new PanelLive2DRoleMediator(panelLive2DRole));
        var panelCustomRole = GameObjectUtility.Instance.FindGameObjectInChildren(View.gameObject, "Panel_Custom", false);
        Facade.RegisterMediator(new PanelCustomRoleMediator(panelCustomRole));
        var panelVRMRole = GameObjectUtility.Instance.FindGameObjectInChildren(View.gameObject, "Panel_VRM", false);
        Facade.RegisterMediator(new PanelVRMRoleMediator(panelVRMRole));
    }

    /// <summary>
    /// 初始化默认角色
    /// </summary>
    private void InitDefaultRole()
    {
        // 如果角色数据不存在 那么使用默认角色
        AppMain.SceneCache cache = AppMain.SceneData.data.cache;
        // The stored role is replaced when the cache is missing, roleType is outside 0 to 4, or
        // roleIndex is null or empty; the default role at index "2" is then activated remotely.
        if (cache == null || cache.roleType < 0 || cache.roleType > 4 || string.IsNullOrEmpty(cache.roleIndex))
        {
            var param2 = new FunParam() { IntValue = "2" };
            var parameters = new FunParam[] { param2 };
            var funcCall = new FunCall() { MethodName = "ActiveDefault", Namespace = "AppMain", className = "RoleManager" };
            funcCall.parameters = parameters;
            ProcessSender.Instance.DoProcessCall(funcCall);

            // With a null cache the default is still activated and announced, but nothing is
            // stored.
            if (cache != null)
            {
                cache.roleType = (int)AppMain.RoleType.Default;
                cache.roleIndex = "2";
                cache.roleName = "";
            }

            SendNotification("switch_role", AppMain.RoleType.Default.ToString() + ":" + 2);
        } else
        {
            // The body has the form "<RoleType name>:<roleIndex>", the same shape as "Default:2"
            // above.
            SendNotification("switch_role", (AppMain.RoleType)cache.roleType + ":" + cache.roleIndex);
        }
    }

    /// <summary>
    /// An off event records its index, and the next on event logs the pair and resets it. Going
    /// from tab 0 to tab 2 logs (0, 2) when the off event arrives first. Both kinds of event send
    /// the show_* notifications below.
    /// </summary>
    void OnValueChanged(int index, bool b)
    {
        if (!b)
        {
            lastToggleOnIndex = index;
        }
        else if (lastToggleOnIndex != -1)
        {
            BI.BILog.Instance().LogEvent_ROLE_TAB_SWITH(lastToggleOnIndex, index);
            lastToggleOnIndex = -1;
        }

        // These depend only on index, not on b, so an off event for tab 0 sends show_defautrole
        // true; the following on event then sets the final state.
        SendNotification("show_defautrole", (index == 0) );
        SendNotification("show_customrole", (index == 1) );
        SendNotification("show_live2Drole", (index == 2) );
        SendNotification("show_VRMrole", (index == 3) );
    }

    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == "show_role")
        {
            View.gameObject.SetActive((bool)notification.Body);
        } else if (notification.Name == "set_role")
        {
            // The body must be an int within toggles; setting isOn raises OnValueChanged when the
            // value changes.
            int index = (int)notification.Body;
            View.toggles[index].isOn = true;
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string> { "show_role", "set_role" };
    }

    public override void OnRegister()
    {
    }

    public override void OnRemove()
    {
    }

}
