/*
 * Lists the user's custom roles as toggles in a scrollable panel and lets the user select, rename,
 * edit or delete them. LoadToggles rebuilds the list from CustomRoleData.data.roles and wires each
 * toggle's click, rename and hover handlers. Selections are stored in SceneData.data.cache, and
 * GetSelected reads them back so LoadToggles and SetSelection can highlight the chosen toggle
 * again. Role data changes are saved with CustomRoleData.Instance2Json, followed by a
 * Json2Instance call through ProcessSender. CustomRoleData.selId is shared state: clicks and
 * hovers set it, and the edit and delete actions read it, and a delete is confirmed in a
 * two-button message box first.
 */
using PureMVC.Patterns;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using AppMain;
using AppMain.UIExpansion;
using UnityEngine.EventSystems;
using System.IO;
using PureMVC.Interfaces;
using CdMsg;

public class PanelCustomRoleView : MonoBehaviour
{
    /// <summary>
    /// New toggles join this group, and a Unity ToggleGroup switches the others off when one is
    /// switched on.
    /// </summary>
    [SerializeField]
    public ToggleGroup togglegroup;
    public Transform content;
    public Button btnCreateNew;
    public ScrollRect scrollView;

    /// <summary>
    /// On the first enable this runs before Start, so LoadToggles has not built the list yet. Later
    /// enables re-sync the highlighted toggle with the cache.
    /// </summary>
    void OnEnable()
    {
        SetSelection();
    }

    void Start()
    {
        LoadToggles();
        // The listener is added once in Start, so re-enabling the panel does not stack duplicate
        // handlers.
        btnCreateNew.onClick.AddListener(CreateNewRole);
    }

    /// <summary>
    /// 删除所有待展示的捏脸数据
    /// </summary>
    public void RemoveTogglesInPanelCustom()
    {
        // The search includes inactive objects and covers every Toggle under this object at any
        // depth, not only under content. DestroyImmediate removes them at once, whereas Destroy
        // would leave them in the hierarchy until the frame ends, where the rebuild and selection
        // code would still find them.
        Toggle[] toggles = GetComponentsInChildren<Toggle>(true);
        foreach (var toggle in toggles)
        {
            DestroyImmediate(toggle.gameObject);
        }
    }

    void CreateNewRole()
    {
        // Opens the creation screens, resets the second one, sends 3 with "set_left" and hides the
        // role list.
        Facade.Instance.SendNotification("show_create", true);
        Facade.Instance.SendNotification("show_create1", true);
        Facade.Instance.SendNotification("reset_create1");
        Facade.Instance.SendNotification("set_left", 3);
        Facade.Instance.SendNotification("show_role", false);
    }

    /// <summary>
    /// 加载并创建捏脸数据的展示列表
    /// </summary>
    public void LoadToggles()
    {
        RemoveTogglesInPanelCustom();//删除所有待展示的捏脸数据

        // The saved id is read before the rebuild so the matching new toggle can be switched on at
        // the end of each iteration.
        string saveSelId = GetSelected();

        //初始化
        for (int index = 0; index < CustomRoleData.data.roles.Count; index++)
        {
            //加载资源
            var i = index;
            var newToggle = CustomToggle_manager.get();//捏脸数据的列表
            // The toggle's name holds the role id, and the click handler, the hover handler and
            // SetSelection identify the role by it.
            newToggle.name = CustomRoleData.data.roles[index].id;

            var tex2d = LoadUtils.loadTexture(CustomRoleData.data.roles[index].icon, false);
            var graChild = newToggle.transform.Find("front");
            // If the icon fails to load, the front image keeps whatever sprite it already had.
            if (tex2d)

            {
                // The sprite spans the whole texture, with its pivot at the bottom-left corner.
                var sp = Sprite.Create(tex2d, new Rect(0, 0, tex2d.width, tex2d.height), new Vector2(0f, 0f));
                graChild.GetComponent<Image>().sprite = sp;
            }
            // Passing false keeps the toggle's local layout values instead of its world position.
            newToggle.transform.SetParent(content, false);
            newToggle.GetComponent<PropogateDrag>().scrollView = scrollView;
            newToggle.GetComponent<Toggle>().group = togglegroup;
            newToggle.GetComponentInChildren<InputField>(true).text = CustomRoleData.data.roles[index].name;

            //更新修改的角色名称
            newToggle.GetComponentInChildren<InputField>(true).onValueChanged.AddListener(delegate (String value)
            {
                // Uses the per-iteration copy i, not index. A C# for-loop variable is shared by
                // all closures, so index would read roles.Count after the loop and go out of
                // range. The handler runs on every text change, so each keystroke saves the JSON
                // and requests a reload.
                CustomRoleData.data.roles[i].name = value;
                CustomRoleData.Instance2Json();
                ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain", className = "CustomRoleData", MethodName = "Json2Instance" });
            });

            EventListener.Get(newToggle.gameObject).onLeftClick = (e) =>
            {
                //"选择"了某个型号
                CustomRoleData.selId = newToggle.name;

                //激活角色
                StartCoroutine(ActiveRole(newToggle.name));
                // SetSelected runs right away, while ActiveRole still waits a frame before
                // activating the role.
                SetSelected(newToggle.name);

                newToggle.GetComponent<Toggle>().isOn = true;
            };

            //创建动作面板
            GameObject hoverMask = HoverMaskManager.GetHoverMask(HoverLayout.BotoomCenter,
                new HoverAction { action = () => { RemoveToggle(); }, type = ActionType.Delete },
                new HoverAction { action = () => { EditToggle(); }, type = ActionType.Edit }
            );
            // The mask is parented to the toggle, moved over the front image and given its size,
            // so the delete and edit buttons cover the icon. It stays hidden until the pointer
            // enters.
            hoverMask.transform.SetParent(newToggle.transform, false);
            hoverMask.transform.position = graChild.position;
            hoverMask.GetComponent<RectTransform>().sizeDelta = graChild.GetComponent<RectTransform>().sizeDelta;
            hoverMask.SetActive(false);

            //创建更多动作列表
            EventListener.Get(newToggle).onEnter = (e) =>
            {
                // Setting selId on hover makes the mask's delete and edit actions, which read
                // selId, act on this role rather than on the last clicked one.
                CustomRoleData.selId = newToggle.name;//"鼠标进入"型号

                //显示动作面板
                hoverMask.SetActive(true);
            };
            EventListener.Get(newToggle).onExit = (e) =>
            {
                //隐藏动作面板
                hoverMask.SetActive(false);
            };

            // An empty saved id never matches, so no toggle is switched on when the cache holds no
            // Custom choice.
            if (!string.IsNullOrEmpty(saveSelId) && newToggle.name == saveSelId)
            {
                newToggle.GetComponent<Toggle>().isOn = true;
            }
        }
    }

    /// <summary>
    /// Turns the loading mask on, waits one frame, then activates the role through
    /// RoleManager.ActiveCustom. The parameter holds the role id, not a position. It then hides the
    /// mask and sends "switch_role" as "Custom:&lt;id&gt;", since concatenating the enum gives its
    /// name.
    /// </summary>
    IEnumerator ActiveRole(string index)
    {
        Facade.Instance.SendNotification("mask_windowLoading", true);
        //显示/refresh角色的UI
        yield return null;
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "ActiveCustom",
            parameters = new FunParam[] { 
                                    new FunParam { StringValue = index }
                                }
        });
        Facade.Instance.SendNotification("mask_windowLoading", false);

        Facade.Instance.SendNotification("switch_role", RoleType.Custom + ":" + index);
    }

    /// <summary>
    /// 选择时记录数据
    /// </summary>
    /// <param name="id"></param>
    private void SetSelected(string id)
    {
        // Records the choice as Custom on tab 1, keyed by role id. If no role has that id,
        // roleName keeps its earlier value.
        SceneData.data.cache.roleType = (int)RoleType.Custom;
        SceneData.data.cache.roleIndex = id;
        SceneData.data.cache.tabIndex = 1;

        if (CustomRoleData.data != null && CustomRoleData.data.roles != null)
        {
            for (int i = 0; i < CustomRoleData.data.roles.Count; i++)
            {
                if (id == CustomRoleData.data.roles[i].id)
                {
                    SceneData.data.cache.roleName = CustomRoleData.data.roles[i].name;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// 读取型号选择
    /// </summary>
    private string GetSelected()
    {
        // Returns the cached id only when it is a Custom choice. Otherwise it returns an empty
        // string, which matches no toggle.
        var cache = SceneData.data.cache;
        if (cache != null
            && cache.roleType != -1
            && !string.IsNullOrEmpty(cache.roleIndex)
            && cache.roleType == (int)RoleType.Custom
        )
        {
            return cache.roleIndex;
        }
        return "";
    }

    /// <summary>
    /// 根据缓存选中某个型号
    /// </summary>
    public void SetSelection()
    {
        string index = GetSelected();
        // Inactive toggles are skipped. Each toggle whose name equals the cached id is switched on
        // and all others are switched off, so an empty id clears them all.
        Toggle[] toggles = GetComponentsInChildren<Toggle>();
        if (toggles.Length != 0)
        {
            for (int i = 0; i < toggles.Length; i++)
            {
                toggles[i].isOn = (index == toggles[i].name);
            }
        }
    }

    /// <summary>
    /// Switches every active toggle under this panel off without touching the cache.
    /// </summary>
    public void ClearSelection()
    {
        Toggle[] toggles = gameObject.GetComponentsInChildren<Toggle>();
        if (toggles.Length != 0)
        {
            foreach (var toggle in toggles)
            {
                toggle.isOn = false;
            }
        }
    }
    #region 操作角色
    public void EditToggle()
    {
        Onclick_Edit_2();
    }

    /// <summary>
    /// Same as EditToggle, except that any open message box is closed first.
    /// </summary>
    public void Onclick_Edit_1()
    {
        messageBox_manager.Close();
        Onclick_Edit_2();
    }

    public void Onclick_Edit_2()
    {
        // Activates the role named by selId at once, without the loading mask and frame wait that
        // ActiveRole uses, then records it as the selection.
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "ActiveCustom",
            parameters = new FunParam[] { new FunParam { StringValue = AppMain.CustomRoleData.selId } }
        });
        Facade.Instance.SendNotification("switch_role", RoleType.Custom + ":" + AppMain.CustomRoleData.selId);
        SetSelected(CustomRoleData.selId);

        messageBox_manager.Close();

        Facade.Instance.SendNotification("set_left", 3);
        Facade.Instance.SendNotification("show_create", true);
        Facade.Instance.SendNotification("show_create1", false);
        Facade.Instance.SendNotification("show_roleSetting", true);

        var role = AppMain.CustomRoleData.data.FindRole(CustomRoleData.selId);

        //加载参数
        var models = ParamData.data.models;
        for (int i = 0; i < models.Count; i++)
        {
            if (models[i].name == role.paramName)
            {
                break;
            }
        }
    }

    /// <summary>
    /// 关闭编辑
    /// </summary>
    public void OnClick_Save()
    {
        // Closes the dialog, shows the creation and role-setting views, and hides this panel.
        messageBox_manager.Close();
        Facade.Instance.SendNotification("set_left", 3);
        Facade.Instance.SendNotification("show_create", true);
        Facade.Instance.SendNotification("show_roleSetting", true);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// 删除捏脸数据的按钮事件
    /// </summary>
    public void RemoveToggle()
    {
        //删除捏脸数据
        messageBox_manager.getDoubleButton("确认删除", "删除【" + AppMain.CustomRoleData.data.FindRole(CustomRoleData.selId).name + "】 角色将无法恢复", "删除", "取消", Onclick_Delete, OnClick_Cancel);
    }

    /// <summary>
    /// Closes the delete confirmation and changes nothing.
    /// </summary>
    public void OnClick_Cancel()
    {
        messageBox_manager.Close();
    }

    public void Onclick_Delete()
    {
        // Removes the role named by selId and saves, then requests the Json2Instance reload the
        // same way a rename does.
        CustomRoleData.data.RemoveItem(CustomRoleData.selId);
        CustomRoleData.Instance2Json();

        ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain", className = "CustomRoleData", MethodName = "Json2Instance" });

        if (AppMain.CustomRoleData.data.roles.Count > 0)
        {
            // If roles remain, the first one is activated by IntValue "0" and becomes both the
            // cached selection and selId.
            ProcessSender.Instance.DoProcessCall(new FunCall
            {
                Namespace = "AppMain",
                className = "RoleManager",
                MethodName = "ActiveCustom",
                parameters = new FunParam[] { new FunParam { IntValue = "0" } }
            });
            SetSelected(CustomRoleData.data.roles[0].id);
            CustomRoleData.selId = CustomRoleData.data.roles[0].id;

            Facade.Instance.SendNotification("switch_role", RoleType.Custom + ":" + AppMain.CustomRoleData.selId);
        }
        else
        {
            // With no roles left, the current role is hidden and selId cleared. If no role is
            // current, selId keeps the deleted id.
            if (AppMain.RoleManager.roleCurrent != null)
            {
                ProcessSender.Instance.DoProcessCall(new FunCall
                {
                    Namespace = "AppMain",
                    className = "RoleManager",
                    MethodName = "SetRoleVisible",
                    parameters = new FunParam[] { new FunParam { BoolValue = "False" } }
                });
                CustomRoleData.selId = null;
            }
        }

        // The list is rebuilt so the deleted toggle disappears and the new selection is
        // highlighted.
        LoadToggles();

        //关闭提示框
        messageBox_manager.Close();
    }
    #endregion
}
