/*
 * A PureMVC mediator for the action panel that rebuilds the panel's toggle list whenever
 * "show_action" makes it visible, choosing the content by the current role type: built-in 3D
 * clips, Live2D motions queried through CdMsg.ProcessSender and MemoryMapper, user-imported MMD
 * VMD files, or a "no actions" tip. Clicking a toggle sends a play (or stop) call naming a class
 * and method through ProcessSender. While HotKeyData.isSetting is true, dragging a toggle onto a
 * hotkey slot rewrites that slot. Each data change is saved with Instance2Json and then followed
 * by a "Json2Instance" call. The two index fields carry the selection and the hovered entry
 * between these handlers.
 */
using PureMVC.Interfaces;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using AppMain;

using PureMVC.Patterns;


/// <summary>PanelActionMediator for the mediator, which is passed for each
/// http://docs.puremvc.org/tools/ref/class_pure_m_v_c_1_1_patterns_1_1_mediator.html
/// </summary>
public class PanelActionMediator : Mediator
{
    /// <summary>NAME for
    /// http://docs.puremvc.org/tools/ref/class_pure_m_v_c_1_1_interfaces_1_1_i_notif.html
    /// </summary>
    public new const string NAME = "PanelActionMediator";
    /// <summary>View for passing PanelActionView
    /// </summary>
    private PanelActionView View;

    /// <summary>
    /// Index of the selected toggle in whichever list was built last (3D clips, Live2D toggles or
    /// MMD actions). LoadToggles and LoadMMDActions turn on the toggle at this index. DeleteToggle
    /// can leave it at -1.
    /// </summary>
    private int index_RightClick = 0;
    /// <summary>
    /// Index of the MMD action the pointer last entered. RemoveToggle and DeleteToggle act on this
    /// entry, not on the selected one.
    /// </summary>
    private int index_Cover = 0;


    /// <summary>
    /// Opens a file dialog for a .vmd file and, unless it is cancelled, starts the import coroutine
    /// on the view. Coroutines need a MonoBehaviour, and this mediator is not one.
    /// </summary>
    public void CreateNewRole()
    {
        OpenFileName openFileName = new OpenFileName();
        openFileName.structSize = Marshal.SizeOf(openFileName);
        // Null-separated description and pattern pair, ended by a double null, in the Win32 dialog
        // filter format.
        openFileName.filter = "VMD(*.vmd*)\0*.vmd\0\0";
        // Preallocated 256-char buffer that the dialog writes the chosen path into. maxFile tells
        // the dialog its size, and fileTitle does the same for the bare file name.
        openFileName.file = new string(new char[256]);
        openFileName.maxFile = openFileName.file.Length;
        openFileName.fileTitle = new string(new char[64]);
        openFileName.maxFileTitle = openFileName.fileTitle.Length;
        openFileName.initialDir = FilePath.AssetsPath.Replace('/', '\\');//默认路径
        openFileName.flags = 0x00081808;
        string filePath = "";

        if (LocalDialog.ShowDialog(openFileName, DialogType.Open))
        {
            filePath = openFileName.file;
        }
        // A cancelled dialog leaves filePath empty, so nothing is imported.
        if (string.IsNullOrEmpty(filePath))
        {
            return;
        }
        View.StartCoroutine(AddAction(openFileName.file, openFileName.fileTitle));
    }

    /// <summary>
    /// Imports a VMD file. It shows a placeholder bar, registers a new MMDAction, copies the file
    /// into the action's folder, saves and reloads the data, and then starts icon generation.
    /// </summary>
    IEnumerator AddAction(string filePath, string fileName)
    {
        // The display name is everything before the first dot, e.g. "dance.v2.vmd" gives "dance".
        string[] splits = fileName.Split(new char[] {
                '.'
            });
        GameObject processObj = UILoadManager.get("UploadingToggleBar");
        processObj.name = "processObj";
        processObj.transform.SetParent(View.mmdActionsGroupRoot, false);
        // Sibling index 0 puts the placeholder at the top of the MMD list.
        processObj.transform.SetSiblingIndex(0);
        processObj.GetComponentInChildren<InputField>().text = splits[0];
        // "enable_left" is sent false once now and once more after yielding a frame, and is set
        // true again only after the copy and save are done.
        SendNotification("enable_left", false);
        yield return null;
        SendNotification("enable_left", false);

        string id = Guid.NewGuid().ToString();
        AppMain.MMDAction action = new AppMain.MMDAction(splits[0], id);
        action.id = Guid.NewGuid().ToString();

        AppMain.MMDActionData.data.AddItem(action);
        string actionDir = action.dir;
        if (!System.IO.Directory.Exists(actionDir))
        {
            System.IO.Directory.CreateDirectory(actionDir);
        }
        // File.Copy throws if the destination file already exists, and the rest of the import then
        // does not run.
        System.IO.File.Copy(filePath, action.action);
        // Resetting the selection to 0 also makes getIcon generate the icon for actions[0].
        index_RightClick = 0;
        AppMain.MMDActionData.Instance2Json();

        // After saving to JSON, this call asks the receiving side to reload MMDActionData from
        // that JSON. The same pair appears after every data change in this file.
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall
        {
            Namespace = "AppMain",
            className = "MMDActionData",
            MethodName = "Json2Instance"
        });
        SendNotification("enable_left", true);
        View.StartCoroutine(getIcon());

    }

    /// <summary>
    /// Waits 0.1 s, then requests icon generation for the action at index_RightClick. It passes the
    /// icon path, two vectors serialized with JsonUtility, a bool and a float as strings. Then it
    /// rebuilds the panel.
    /// </summary>
    IEnumerator getIcon()
    {
        yield return new WaitForSeconds(0.1f);
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "genIcon",
            parameters = new CdMsg.FunParam[] {
                new CdMsg.FunParam { StringValue = AppMain.MMDActionData.data.actions[index_RightClick].icon},
                new CdMsg.FunParam { Vector3Value = JsonUtility.ToJson(new Vector3(0,1,2)),},
                 new CdMsg.FunParam { Vector3Value = JsonUtility.ToJson(new Vector3(0,-180,0)),},
                 new CdMsg.FunParam { BoolValue = "false"},
                 new CdMsg.FunParam { FloatValue=  "5"}
            }
        });
        LoadToggles();
    }

    /// <summary>
    /// Rebuilds the MMD list with one toggle per entry in MMDActionData.data.actions. Each toggle
    /// has an editable name, a hover delete mask, a click that plays the action, and the selection
    /// highlight.
    /// </summary>
    public void LoadMMDActions()
    {
        View.RemoveMMDActionToggles();
        for (int i = 0; i < AppMain.MMDActionData.data.actions.Count; i++)
        {
            // A per-iteration copy, so each closure below captures its own index rather than the
            // loop variable's final value.
            int index_logging = i;
            AppMain.MMDAction action = AppMain.MMDActionData.data.actions[i];

            GameObject newToggle = CustomToggle_manager.get();
            newToggle.transform.SetParent(View.mmdActionsGroupRoot, false);
            newToggle.GetComponent<Toggle>().group = View.mmdActionsToggleGroup;

            Transform front = newToggle.transform.Find("front");
            Texture2D iconBg = LoadUtils.loadTexture(AppMain.MMDActionData.data.actions[i].icon);
            // A missing texture leaves the toggle's default sprite in place.
            if (iconBg)
            {
                Sprite s = Sprite.Create(iconBg, new Rect(0, 0, iconBg.width, iconBg.height), new Vector2(0, 0));
                front.GetComponent<Image>().sprite = s;
            }

            newToggle.GetComponentInChildren<InputField>().text = action.name;
            // Fires on every edit of the field, so each keystroke renames the entry, saves the
            // JSON and requests a reload.
            newToggle.GetComponentInChildren<InputField>().onValueChanged.AddListener((value) =>
               {
                   AppMain.MMDActionData.data.actions[index_logging].name = value;
                   AppMain.MMDActionData.Instance2Json();
                   CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall
                   {
                       Namespace = "AppMain",
                       className = "MMDActionData",
                       MethodName = "Json2Instance",
                   });
               });

            newToggle.GetComponent<AppMain.UIExpansion.PropogateDrag>().scrollView = View.mmdActionsScrollView;

            GameObject hoverMask = HoverMaskManager.GetHoverMask(HoverLayout.BotoomCenter,
                new HoverAction[] {
                    new HoverAction
                    {
                        action = () =>
                        {
                            RemoveToggle();
                        },
                        type = ActionType.Delete
                    }
                });
            // The mask is placed over the "front" image at the same size and stays hidden until
            // the pointer enters the toggle.
            hoverMask.transform.SetParent(newToggle.transform, false);
            hoverMask.transform.position = front.position;
            hoverMask.GetComponent<RectTransform>().sizeDelta = front.GetComponent<RectTransform>().sizeDelta;
            hoverMask.SetActive(false);

            EventListener.Get(newToggle).onEnter = (e) =>
            {
                // Recording the hovered index here is what tells the delete button which action to
                // remove.
                index_Cover = index_logging;
                hoverMask.SetActive(true);
            };
            EventListener.Get(newToggle).onExit = (e) =>
            {
                hoverMask.SetActive(false);
            };
            EventListener.Get(newToggle.gameObject).onLeftClick = (e) =>
            {
                ClickTogggle(index_logging);
            };
            if (i == index_RightClick)
            {
                newToggle.GetComponent<Toggle>().isOn = true;
            }
        }
    }

    /// <summary>
    /// Records the selection and sends PlayActionMMD with the list index as a string.
    /// </summary>
    public void ClickTogggle(int index)
    {
        index_RightClick = index;
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "PlayActionMMD",
            parameters = new CdMsg.FunParam[] {
                new CdMsg.FunParam { IntValue =  index.ToString()} }
        });
    }

    /// <summary>
    /// Asks for confirmation before deleting the hovered action (index_Cover). Only the confirm
    /// button calls DeleteToggle; both buttons close the box.
    /// </summary>
    public void RemoveToggle()
    {
        messageBox_manager.getDoubleButton("确认删除", "删除【" + AppMain.MMDActionData.data.actions[index_Cover].name + "】 动作将无法恢复", "删除", "取消", delegate
        {
            DeleteToggle();
            messageBox_manager.Close();

        }, delegate
        {
            messageBox_manager.Close();
        });

    }

    /// <summary>
    /// Deletes the hovered action's folder and data entry, saves and reloads, shifts the selection
    /// index to match, and rebuilds the panel.
    /// </summary>
    public void DeleteToggle()
    {
        // Must be computed before the indices shift below.
        bool isCurrent = index_RightClick == index_Cover;

        if (System.IO.Directory.Exists(AppMain.MMDActionData.data.actions[index_Cover].dir))
        {
            System.IO.Directory.Delete(AppMain.MMDActionData.data.actions[index_Cover].dir, true);
        }
        AppMain.MMDActionData.data.RemoveItem(index_Cover);
        AppMain.MMDActionData.Instance2Json();
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall
        {
            Namespace = "AppMain",
            className = "MMDActionData",
            MethodName = "Json2Instance"
        });
        // Keeps the selection on the same action after removal. For example, with selected 3 and
        // removed 1 the selection becomes 2. Removing the selected one also decrements, so
        // removing entry 0 while it is selected gives -1.
        if (index_RightClick >= index_Cover)
        {
            index_RightClick--;
        }
        // If the deleted action was playing, the first remaining one is played. If the list is now
        // empty, the selection stays shifted (e.g. -1) and no toggle is turned on.
        if (isCurrent && AppMain.MMDActionData.data.actions.Count > 0)
        {
            ClickTogggle(0);
        }
        LoadToggles();
    }

    /// <summary>Constructor
    /// </summary>
    public PanelActionMediator(object viewComponent) : base(NAME, viewComponent)
    {
        // The view component must be a GameObject carrying PanelActionView. The create button is
        // wired to the VMD import.
        View = (ViewComponent as GameObject).GetComponent<PanelActionView>();
        View.btnCreateNew.onClick.AddListener(CreateNewRole);
    }

    /// <summary>HandleNotification
    /// </summary>
    public override void HandleNotification(INotification notification)
    {
        string name = notification.Name;
        if (name == "show_action")
        {
            // The body must be a bool; any other body makes the cast throw. The list is rebuilt
            // only when the panel is shown.
            View.gameObject.SetActive((bool)notification.Body);
            if ((bool)notification.Body)
            {
                LoadToggles();
            }
        }
    }

    /// <summary>ListNotificationInterests
    /// </summary>
    public override IList<string> ListNotificationInterests()
    {
        // "show_action" is the only notification this mediator reacts to.
        return new List<string> { 
        "show_action"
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

    /// <summary>
    /// Rebuilds the panel according to the current role type and wires click and hotkey-drag
    /// handlers onto each toggle.
    /// </summary>
    public void LoadToggles()
    {
        string roleType = null;
        // The app's roleType string wins if set. Otherwise it falls back to SceneData's cached
        // role, or Default when there is no cache.
        if (string.IsNullOrEmpty(AppMain.AppMain.GetInstance().roleType))
        {
            // Casting the cached int to RoleType and concatenating gives the enum member's name. A
            // value with no member gives its digits, so a cached -1 yields "-1", which the next
            // check accepts.
            roleType = SceneData.data.cache == null ? RoleType.Default.ToString() : (RoleType)SceneData.data.cache.roleType + "";
        }
        else
        {
            roleType = AppMain.AppMain.GetInstance().roleType;
        }
        // Clears the previous toggles and resets the view to the non-MMD list before a branch
        // fills it or replaces it with a tip.
        View.RemoveTogglesInPanelCustom();
        View.SetIsHaveActions(true);
        if (roleType == RoleType.VRM+""
            || roleType == RoleType.Default+ ""
            || roleType == RoleType.Null + ""
            || roleType == "-1")
        {
            for (int i = 0; i < ActionManager.clips3d.Count; i++)
            {
                int k = i;

                GameObject newToggle = CustomToggle_manager.get();
                newToggle.transform.SetParent(View.group_, false);
                newToggle.GetComponent<Toggle>().group = View.group;

                Texture2D iconBg = ActionManager.clips3dIcon[i];
                if (iconBg)
                {
                    Sprite s = Sprite.Create(iconBg, new Rect(0, 0, iconBg.width, iconBg.height), new Vector2(0, 0));
                    newToggle.transform.Find("front").GetComponent<Image>().sprite = s;
                }
                // The display name is looked up by the icon texture's name, so every icon's name
                // must be a key in clipTransName.
                string name = ActionManager.clipTransName[iconBg.name];

                newToggle.GetComponentInChildren<InputField>().text = name;
                // Disabled so built-in clip names cannot be edited.
                newToggle.GetComponentInChildren<InputField>().enabled = false;
                newToggle.GetComponent<AppMain.UIExpansion.PropogateDrag>().scrollView = View.scrollView;

                EventListener.Get(newToggle.gameObject).onLeftClick = (e) =>
                {
                    // Shares index_RightClick with the other lists, so the highlight index carries
                    // over when the role type changes.
                    index_RightClick = k;
                    CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall
                    {
                        Namespace = "AppMain",
                        className = "RoleManager",
                        MethodName = "PlayAction3D",
                        parameters = new CdMsg.FunParam[] {
                        new CdMsg.FunParam { IntValue =  k.ToString()} }
                    });
                };
                if (i == index_RightClick)
                {
                    newToggle.GetComponent<Toggle>().isOn = true;
                }
                // Hotkey dragging works only while HotKeyData.isSetting is true. The drag starts
                // by cloning the toggle's "front" image as a 72×72 copy under the view's
                // grandparent and placing it at the pointer.
                EventListener.Get(newToggle.gameObject).onBeginDrag = (e) =>
                {
                    if (!HotKeyData.isSetting) return;
                    HotKeyDragObj.dragObj = GameObject.Instantiate(
                        newToggle.transform.Find("front").gameObject,
                        View.transform.parent.parent);
                    // mapId is the clip index as a string, with type Action, so the hotkey later
                    // refers to the 3D clip by index.
                    HotKeyDragObj.hotkey = new ModelHotKey(newToggle.GetComponentInChildren<InputField>().text)
                    {
                        name = name,
                        type = HotKeyType.Action + "",
                        mapId = k + ""
                    };

                    RectTransform rectTra = HotKeyDragObj.dragObj.GetComponent<RectTransform>();
                    rectTra.sizeDelta = Vector2.one * 72f;

                    Vector3 newPos;
                    if (RectTransformUtility.ScreenPointToWorldPointInRectangle(rectTra, e.position,
                        e.pressEventCamera, out newPos))
                    {
                        rectTra.position = newPos;
                    }
                };

                EventListener.Get(newToggle.gameObject).onDrag = (e) =>
                {
                    if (!HotKeyData.isSetting) return;
                    DragUI.ModifyDragPosition(HotKeyDragObj.dragObj.GetComponent<RectTransform>(), e);
                };
                // On drop, every UI element under the mouse tagged "HotKeyPoll" is treated as a
                // hotkey slot and receives this action.
                EventListener.Get(newToggle.gameObject).onEndDrag = (e) =>
                {
                    //原理：碰撞检测
                    if (!HotKeyData.isSetting) return;
                    PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
                    pointerEventData.position = Input.mousePosition;
                    List<RaycastResult> raycastResults = new List<RaycastResult>();
                    if (EventSystem.current)
                    {
                        EventSystem.current.RaycastAll(pointerEventData, raycastResults);
                    }
                    for (int n = 0; n < raycastResults.Count; n++)
                    {
                        if (raycastResults[n].gameObject.tag.Equals("HotKeyPoll"))
                        {
                            // The slot index is its sibling index minus one, e.g. sibling 3 maps
                            // to models[2]. This assumes one non-slot child comes before the
                            // slots.
                            int index = raycastResults[n].gameObject.transform.GetSiblingIndex() - 1;
                            ModelHotKey hotkey = HotKeyData.data.models[index];

                            HotKeyData.data.ClearItemIcon(index);

                            hotkey.name = HotKeyDragObj.hotkey.name;
                            hotkey.mapId = HotKeyDragObj.hotkey.mapId;
                            hotkey.type = HotKeyDragObj.hotkey.type;

                            Sprite sprite = HotKeyDragObj.dragObj.GetComponent<Image>().sprite;
                            Texture2D texture = sprite.texture;
                            // Action-type icons are passed through getUnreadTexture before saving;
                            // other types save the sprite texture directly.
                            if (hotkey.type == HotKeyType.Action + "")
                            {
                                LoadUtils.saveTexture(LoadUtils.getUnreadTexture(texture), hotkey.icon);
                            }
                            else
                            {
                                LoadUtils.saveTexture(texture, hotkey.icon);
                            }

                            // GetComponentsInChildren includes the slot's own Image if it has one,
                            // so element [1] is the first Image after it, which receives the
                            // action's sprite.
                            raycastResults[n].gameObject.GetComponentsInChildren<Image>()[1].sprite = sprite;
                            raycastResults[n].gameObject.GetComponentInChildren<Text>().text = HotKeyDragObj.hotkey.name;

                            HotKeyData.Instance2Json();
                            CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall
                            {
                                Namespace = "AppMain",
                                className = "HotKeyData",
                                MethodName = "Json2Instance"
                            });
                            SendNotification("refresh_hotkey");

                            BI.BILog.Instance().LogEvent_ACTION_USE_SHORTCUT(hotkey.mapId, hotkey.name);
                        }
                    }

                    // The dragged copy is destroyed whether or not it landed on a slot.
                    UnityEngine.Object.Destroy(HotKeyDragObj.dragObj);
                };
            }
        }
        else if (roleType == RoleType.Live2D+"")
        {
            // The call is made first and its result is read from MemoryMapper right after, as a
            // JSON int. The string is then cleared so the next read does not see this value.
            CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall
            {
                Namespace = "AppMain",
                className = "ActionManager",
                MethodName = "GetLive2DActionCount",
            });
            int live2DCount = Newtonsoft.Json.JsonConvert.DeserializeObject<int>(MemoryMapper.ReadString());
            MemoryMapper.StringClear();
            // Zero or a negative count shows a tip instead of a list.
            if (live2DCount <= 0)
            {
                View.SetIsHaveActions(false, "当前live2D角色没有自带动作哦！");
                return;
            }

            CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall
            {
                Namespace = "AppMain",
                className = "RoleManager",
                MethodName = "GetLive2DIndex",
            });
            // Selects which entry of Live2DRoleData.data.roles supplies the icon and the id used
            // in hotkey mapIds.
            int live2DIndex = Newtonsoft.Json.JsonConvert.DeserializeObject<int>(MemoryMapper.ReadString());
            MemoryMapper.StringClear();
            // Builds count + 1 toggles. Toggle 0 reuses the first built-in 3D clip's icon and name
            // and stops the current action. Toggles 1..count are the role's motions.
            for (int i = 0; i < live2DCount + 1; i++)
            {
                GameObject newToggle = CustomToggle_manager.get();
                if (i == 0)
                {
                    newToggle.transform.SetParent(View.group_, false);
                    newToggle.GetComponent<Toggle>().group = View.group;
                    Texture2D iconBg = ActionManager.clips3dIcon[i];
                    if (iconBg)
                    {
                        Sprite s = Sprite.Create(iconBg, new Rect(0, 0, iconBg.width, iconBg.height), new Vector2(0, 0));
                        newToggle.transform.Find("front").GetComponent<Image>().sprite = s;
                    }
                    string name = ActionManager.clipTransName[iconBg.name];

                    newToggle.GetComponentInChildren<InputField>().text = name;
                    newToggle.GetComponentInChildren<InputField>().enabled = false;

                    EventListener.Get(newToggle.gameObject).onLeftClick = (e) =>
                    {
                        // Clicking toggle 0 selects it and sends StopAction, which takes no
                        // parameters.
                        index_RightClick = 0;
                        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall
                        {
                            Namespace = "AppMain",
                            className = "RoleManager",
                            MethodName = "StopAction",
                        });
                    };
                    EventListener.Get(newToggle.gameObject).onBeginDrag = (e) =>
                    {
                        if (!HotKeyData.isSetting) return;
                        HotKeyDragObj.dragObj = GameObject.Instantiate(
                        newToggle.transform.Find("front").gameObject,
                        View.transform.parent.parent);

                        HotKeyDragObj.hotkey = new ModelHotKey(newToggle.GetComponentInChildren<InputField>().text)
                        {
                            name = name,
                            type = HotKeyType.Action.ToString(),
                            mapId = 0 + ""
                        };

                        RectTransform rectTra = HotKeyDragObj.dragObj.GetComponent<RectTransform>();
                        rectTra.sizeDelta = Vector2.one * 72f;

                        Vector3 newPos;
                        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(rectTra, e.position,
                              e.pressEventCamera, out newPos))
                        {
                            rectTra.position = newPos;
                        }
                    };
                }
                else
                {
                    int k = i;
                    newToggle.transform.SetParent(View.group_, false);
                    newToggle.GetComponent<Toggle>().group = View.group;

                    Texture2D iconBg =LoadUtils.loadTexture( Live2DRoleData.data.roles[live2DIndex].icon);
                    if (iconBg)
                    {
                        Sprite s = Sprite.Create(iconBg, new Rect(0, 0, iconBg.width, iconBg.height), new Vector2(0, 0));
                        newToggle.transform.Find("front").GetComponent<Image>().sprite = s;
                    }
                    // Labelled "动作" plus the toggle index, so motions are numbered from 1 on
                    // screen.
                    newToggle.GetComponentInChildren<InputField>().text = "动作" + k;
                    newToggle.GetComponentInChildren<InputField>().enabled = false;
                    EventListener.Get(newToggle.gameObject).onLeftClick = (e) =>
                    {
                        index_RightClick = k;
                        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall
                        {
                            Namespace = "AppMain",
                            className = "RoleManager",
                            MethodName = "PlayAction2D",
                            parameters = new CdMsg.FunParam[] {
                        new CdMsg.FunParam { IntValue =  (k-1).ToString()} }
                        });
                    };
                    EventListener.Get(newToggle.gameObject).onBeginDrag = (e) =>
                    {
                        if (!HotKeyData.isSetting) return;
                        HotKeyDragObj.dragObj = GameObject.Instantiate(
                        newToggle.transform.Find("front").gameObject,
                        View.transform.parent.parent);
                        HotKeyDragObj.hotkey = new ModelHotKey(newToggle.GetComponentInChildren<InputField>().text)
                        {
                            name = "动作" + k,
                            type = HotKeyType.L2dAction.ToString(),
                            mapId = Live2DRoleData.data.roles[live2DIndex].id + ":" + (k-1) 
                        };

                        RectTransform rectTra = HotKeyDragObj.dragObj.GetComponent<RectTransform>();
                        rectTra.sizeDelta = Vector2.one * 72f;

                        Vector3 newPos;
                        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(rectTra, e.position,
                              e.pressEventCamera, out newPos))
                        {
                            rectTra.position = newPos;
                        }
                    };
                }
                if (i == index_RightClick)
                {
                    newToggle.GetComponent<Toggle>().isOn = true;
                }
                // The drag-move and drop handlers match the 3D branch and are shared by all Live2D
                // toggles, including toggle 0.
                EventListener.Get(newToggle.gameObject).onDrag = (e) =>
                {
                    if (!HotKeyData.isSetting) return;
                    DragUI.ModifyDragPosition(HotKeyDragObj.dragObj.GetComponent<RectTransform>(), e);
                };

                EventListener.Get(newToggle.gameObject).onEndDrag = (e) =>
                {
                    if (!HotKeyData.isSetting) return;
                    PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
                    pointerEventData.position = Input.mousePosition;
                    List<RaycastResult> raycastResults = new List<RaycastResult>();
                    if (EventSystem.current)
                    {
                        EventSystem.current.RaycastAll(pointerEventData, raycastResults);
                    }
                    for (int n = 0; n < raycastResults.Count; n++)
                    {
                        if (raycastResults[n].gameObject.tag.Equals("HotKeyPoll"))
                        {
                            int index = raycastResults[n].gameObject.transform.GetSiblingIndex() - 1;
                            ModelHotKey hotkey = HotKeyData.data.models[index];

                            HotKeyData.data.ClearItemIcon(index);

                            hotkey.name = HotKeyDragObj.hotkey.name;
                            hotkey.mapId = HotKeyDragObj.hotkey.mapId;
                            hotkey.type = HotKeyDragObj.hotkey.type;

                            Sprite sprite = HotKeyDragObj.dragObj.GetComponent<Image>().sprite;
                            Texture2D texture = sprite.texture;
                            if (hotkey.type == HotKeyType.Action + "")
                            {
                                LoadUtils.saveTexture(LoadUtils.getUnreadTexture(texture), hotkey.icon);
                            }
                            else
                            {
                                LoadUtils.saveTexture(texture, hotkey.icon);
                            } 

                            raycastResults[n].gameObject.GetComponentsInChildren<Image>()[1].sprite = sprite;
                            raycastResults[n].gameObject.GetComponentInChildren<Text>().text = HotKeyDragObj.hotkey.name;

                            HotKeyData.Instance2Json();
                            CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall
                            {
                                Namespace = "AppMain",
                                className = "HotKeyData",
                                MethodName = "Json2Instance"
                            });
                            SendNotification("refresh_hotkey");
                            BI.BILog.Instance().LogEvent_ACTION_USE_SHORTCUT(hotkey.mapId, hotkey.name);
                        }
                    }

                    UnityEngine.Object.Destroy(HotKeyDragObj.dragObj);
                };
            }
        }
        else if (roleType == RoleType.Custom+"")
        {
            int currFrameIndex = SceneData.data.cache.tabIndex;
            string tips = "PSD生成的角色无法使用动作哦！";
            // Chooses the tip from the cached tab index: 0 gets the general message, any other
            // index the PSD-specific one.
            if (currFrameIndex == 0)
            {
                tips = "当前角色无法使用动作哦！";
            }
            View.SetIsHaveActions(false, tips);
        }
        else if (roleType == RoleType.MMD+"")
        {
            // Switches the view to the MMD list before filling it.
            View.SetMMDActions();
            LoadMMDActions();
        }
    }
}
