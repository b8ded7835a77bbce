/*
 * Shows the Live2D roles in `Live2DRoleData.data.roles` as a list of toggles and lets the user
 * select, rename, delete, map expressions for, and import roles. After each change to the list,
 * the data is saved with `Instance2Json`. `ProcessSender` is then told to reload it with
 * `Json2Instance`, and `RoleManager` is asked to activate a role or hide it. The chosen role is
 * stored in `SceneData.data.cache`, so toggles can be highlighted again when the panel is rebuilt
 * or re-enabled. The shared field `index_RightClick` decides which role the delete and expression
 * actions work on.
 */
using UnityEngine;
using PureMVC.Patterns;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using System.IO;
using System.Runtime.InteropServices;
using AppMain;
using AppMain.UIExpansion;
using UnityEngine.EventSystems;
using System.Collections;
using CdMsg;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.Json;
public class PanelLive2DRoleView : MonoBehaviour
{
    public Transform group;
    public ToggleGroup togglegroup;
    public Button addmodel;
    public ScrollRect scrollView;
    /// <summary>
    /// Index into `roles` used by `DeleteToggle`, `MapperAnimoji` and `addModel`. It is set by
    /// right-click, left-click and pointer enter, so the hover delete button acts on the toggle
    /// under the pointer.
    /// </summary>
    private int index_RightClick = 0;
    /// <summary>
    /// True while the `getIcon` coroutine runs; `addModel` ignores clicks until it is false again.
    /// </summary>
    private bool loading = false;
    /// <summary>
    /// Re-applies the cached selection to the existing toggles each time the panel becomes active.
    /// </summary>
    void OnEnable()
    {
        SetSelection();
    }
    void Start()
    {
        // Builds the toggles once and hooks the add button; later rebuilds come from `LoadToggles`
        // calls after edits.
        LoadToggles();
        addmodel.onClick.AddListener(addModel);
    }
    public void RemoveTogglesInPanelCustom()
    {
        Toggle[] tomore = group.GetComponentsInChildren<Toggle>();
        foreach (Toggle toggle in tomore)
        {
            // `DestroyImmediate` removes the old toggles at once, not at the end of the frame.
            // Otherwise `GetComponentsInChildren` calls later in the same frame would still find
            // them and shift every index.
            DestroyImmediate(toggle.gameObject);
        }
    }
    public void RemoveToggle()
    {
        // The role name is read when the dialog is built. Confirming runs `DeleteToggle` and
        // closes the box; cancelling only closes it.
        messageBox_manager.getDoubleButton("确认删除", "删除【" + Live2DRoleData.data.roles[index_RightClick].name + "】"+" 角色将无法恢复", "删除", "取消", () => {
            DeleteToggle();
            messageBox_manager.Close();
        }, messageBox_manager.Close);
    }
    
    /// <summary>
    /// Order matters: delete the folder, remove the entry, save and reload, clamp the index, then
    /// activate a role or hide, and finally rebuild toggles so each closure index matches the
    /// shorter list.
    /// </summary>
    public void DeleteToggle()
    {
        if(Directory.Exists(Live2DRoleData.data.roles[index_RightClick].dir))
        {
            // Recursive delete removes the copied model files with the folder.
            Directory.Delete(Live2DRoleData.data.roles[index_RightClick].dir,true);
        }
        Live2DRoleData.data.RemoveItem(index_RightClick);
        Live2DRoleData.Instance2Json();
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "Live2DRoleData",
            MethodName = "Json2Instance"
        });
        

        // Keeps the index inside the list. With 3 roles, deleting index 2 leaves 2 roles and the
        // index becomes 1; deleting the last role leaves -1.
        if(index_RightClick>= Live2DRoleData.data.roles.Count)
        {
            index_RightClick = Live2DRoleData.data.roles.Count -1;
        }
        // After a delete, the first role is always activated and cached, not the neighbour of the
        // deleted one.
        if (Live2DRoleData.data.roles.Count > 0)
        {
            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "RoleManager",
                MethodName = "ActiveLive2D",
                parameters = new FunParam[]{
                    new FunParam{IntValue=0.ToString(),}},
            });
            SetSelected(Live2DRoleData.data.roles[0].id, Live2DRoleData.data.roles[0].name);
            Facade.Instance.SendNotification("switch_role", RoleType.Live2D.ToString() + ":" + Live2DRoleData.data.roles[0].id);
        }
        else
        {
            // With no roles left, the role is hidden instead of activated.
            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "RoleManager",
                MethodName = "SetRoleVisible",
                parameters = new FunParam[]{
                    new FunParam{
                    BoolValue=false.ToString(),}},
            });
        }
        LoadToggles();
    }

    /// <summary>
    /// Stores the index so the menu actions below work on the clicked role, then opens the menu at
    /// the mouse position.
    /// </summary>
    public void ToggleRightClick(int index)
    {
        index_RightClick = index;
        RightClickMenu rightClickMenu = new RightClickMenu();
        rightClickMenu.InitMenu();
        rightClickMenu.ShowMenu(Input.mousePosition);
        rightClickMenu.AddItem("删除", RemoveToggle);
        rightClickMenu.AddItem("表情", MapperAnimoji);
    }

    /// <summary>
    /// Opens expression mapping for `index_RightClick`. It selects that toggle, sets all drive to
    /// false, then activates mapping with the index and role type. `show_ExpMapping` is sent even
    /// when no toggles exist.
    /// </summary>
    private void MapperAnimoji()
    {
        Live2DRoleData.editingIndex = index_RightClick;
        Toggle[] toggles = GetComponentsInChildren<Toggle>();
        if (toggles.Length>0)
        {
            // Relies on the child toggle order matching the order of `roles`, as `LoadToggles`
            // builds them.
            toggles[index_RightClick].isOn=true;
            ProcessSender.Instance.DoProcessCall(new FunCall {
            Namespace="",
            className="AIHandler",
            MethodName="SetAllDrive",
            parameters=new FunParam[]{
                new FunParam{
                BoolValue="false",}},
            });
            ProcessSender.Instance.DoProcessCall(new FunCall {
                Namespace="AppMain",
                className="RoleExpManager",
                MethodName="ActiveExpMapping",
                parameters=new FunParam[]{
                    new FunParam{
                        IntValue=index_RightClick.ToString(),},
                    new FunParam{
                        StringValue=RoleType.Live2D.ToString()},
                }
            });
        }
        Facade.Instance.SendNotification("show_ExpMapping", true);
    }
    
    
    public void LoadToggles()
    {
        RemoveTogglesInPanelCustom();
        // The selection is read once before the loop and used to highlight the matching toggle as
        // it is created.
        string selected = GetSelected();
        for (int i = 0; i < Live2DRoleData.data.roles.Count; i++)
        {
            // Copies `i` so that each closure keeps its own index. The `for` variable is shared,
            // so capturing it would give every handler the final `Count`.
            int k = i;
            GameObject newToggle = CustomToggle_manager.get();
            // The toggle is named after the role id; `SetSelection` and the highlight below
            // compare this name with the cached id.
            newToggle.name = Live2DRoleData.data.roles[i].id;
            newToggle.transform.SetParent(group, false);
            newToggle.GetComponent<Toggle>().group = togglegroup;
            Transform frontTransform = newToggle.transform.Find("front");
            Texture2D texture = LoadUtils.loadTexture(Live2DRoleData.data.roles[i].icon);
            // A missing or unreadable icon leaves the prefab's own sprite on the front image.
            if (texture)
            {
                // The sprite covers the whole texture and uses a bottom-left pivot.
                Sprite icon = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                frontTransform.GetComponent<Image>().sprite = icon;
            }

            // Left click activates the role through a coroutine, stores it as the cached selection
            // and turns the toggle on.
            EventListener.Get(newToggle.gameObject).onLeftClick = (e) =>
            {
                index_RightClick = k;
                StartCoroutine(ActiveRole(k));
                SetSelected(newToggle.name, Live2DRoleData.data.roles[k].name);
                newToggle.GetComponent<Toggle>().isOn = true;
            };
            // Only the right button opens the menu; other buttons do nothing here.
            EventListener.Get(newToggle).onClick = (e) => { if (e.button == PointerEventData.InputButton.Right) ToggleRightClick(k); };
            newToggle.GetComponentInChildren<InputField>().text = Live2DRoleData.data.roles[i].name;
            newToggle.GetComponent<PropogateDrag>().scrollView = scrollView;
            // Each edit to the name field renames the role, saves, and asks for a reload, so
            // typing a 5-letter name triggers 5 saves.
            newToggle.GetComponentInChildren<InputField>().onValueChanged.AddListener((string value) =>
            {
                Live2DRoleData.data.roles[k].name = value;
                Live2DRoleData.Instance2Json();
                ProcessSender.Instance.DoProcessCall(new FunCall()
                {
                    Namespace = "AppMain",
                    className = "Live2DRoleData",
                    MethodName = "Json2Instance"
                });
            }
            );
           // The hover delete action goes through `RemoveToggle`, which uses `index_RightClick` as
           // set by `onEnter` below.
           GameObject hoverMask =  HoverMaskManager.GetHoverMask(HoverLayout.BotoomCenter, 
           new HoverAction[]{
               new HoverAction{ 
                   action=()=>{RemoveToggle();}, 
                   type=ActionType.Delete
               },

           }
           );
            hoverMask.transform.SetParent(newToggle.transform,false);
            // Places the mask over the front image with the same size, hidden until the pointer
            // enters.
            hoverMask.transform.position = frontTransform.position;
            hoverMask.GetComponent<RectTransform>().sizeDelta = frontTransform.GetComponent<RectTransform>().sizeDelta;
            hoverMask.SetActive(false);
            EventListener.Get(newToggle).onEnter = (e) =>
            {
                index_RightClick = k;
                hoverMask.SetActive(true);
            };
            EventListener.Get(newToggle).onExit = (e) =>
            {
                hoverMask.SetActive(false);
            };
            //如果列表中已经有保存的项  就在读取 pc过来时高亮
            if (!string.IsNullOrEmpty(selected))
            {
                if (newToggle.name == selected)
                {
                    newToggle.GetComponent<Toggle>().isOn = true;
                }
            }
          
        }
    }

    /// <summary>
    /// Shows the loading mask and yields one frame so it can be drawn before activation. It then
    /// activates the role by index, hides the mask, and sends `switch_role` as "Live2D:&lt;id&gt;".
    /// </summary>
    IEnumerator ActiveRole(int index)
    {
        Facade.Instance.SendNotification("mask_windowLoading", true);
        yield return null;
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "ActiveLive2D",
            parameters = new FunParam[]{
                new FunParam{
                    IntValue=index.ToString(),},}
        });
        Facade.Instance.SendNotification("mask_windowLoading", false);
        Facade.Instance.SendNotification("switch_role", RoleType.Live2D.ToString() + ":" + Live2DRoleData.data.roles[index].id);
    }

    /// <summary>
    /// Records the role as the cached scene selection, with role type Live2D and tab index 2.
    /// </summary>
    void SetSelected(string id, string roleName)
    {
        SceneData.data.cache.roleType = (int)RoleType.Live2D;
        SceneData.data.cache.roleIndex = id;
        SceneData.data.cache.tabIndex = 2;
        SceneData.data.cache.roleName = roleName;
    }

    /// <summary>
    /// Returns the cached id only when the cache holds a Live2D role; otherwise it returns "",
    /// which no toggle name matches.
    /// </summary>
    string GetSelected()
    {
        SceneCache cache = SceneData.data.cache;
        if (cache != null && cache.roleType != -1 && !string.IsNullOrEmpty(cache.roleIndex) && cache.roleType == (int)RoleType.Live2D)
        {
            return cache.roleIndex;
        }
        else return "";
    }

    public void SetSelection()
    {
        string selected = GetSelected();
        Toggle[] toggles = GetComponentsInChildren<Toggle>();
        if (toggles.Length > 0)
        {
            for (int i = 0; i < toggles.Length; i++)
            {
                // Sets every toggle, so only the one whose name equals the cached id is on; an
                // empty selection turns all of them off.
                toggles[i].isOn = selected == toggles[i].name;
            }
        }
    }

    public void addModel()
    {
        // Model import is offered only on the Windows player and editor; on other platforms the
        // button does nothing.
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            if (!loading)
            {
                OpenFileName ofn = new OpenFileName();
                // Fills the native open-file struct: the filter pairs use `\0` separators and end
                // with a double `\0`. The file and title buffers are 256 and 64 chars, and their
                // lengths are passed as limits.
                ofn.structSize = Marshal.SizeOf(ofn);
                ofn.filter = "model3.json(*.model3.json)\0*.model3.json\0\0";
                ofn.file = new string(new char[256]);
                ofn.maxFile = ofn.file.Length;
                ofn.fileTitle = new string(new char[64]);
                ofn.maxFileTitle = ofn.fileTitle.Length;
                ofn.initialDir = FilePath.AssetsPath.Replace('/', '\\');//默认路径
                ofn.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008;//OFN_EXPLORER|OFN_FILEMUSTEXIST|OFN_PATHMUSTEXIST|OFN_NOCHANGEDIR

                if (LocalDialog.ShowDialog(ofn, DialogType.Open))
                {
                    //复制文件夹
                    string id = System.Guid.NewGuid().ToString();
                    // The role name is the picked file title up to its first dot, so
                    // "hiyori.model3.json" gives "hiyori".
                    Live2DRole role = new Live2DRole(ofn.fileTitle.Split('.')[0], id);
                    role.id = System.Guid.NewGuid().ToString();
                    Live2DRoleData.data.AddItem(role);
                    // `role.dir` comes from the new role, and the folder is created when absent.
                    string path = role.dir;
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);
                    // The whole folder of the picked file is copied, because a model3.json names
                    // its moc, textures and other files by relative path.
                    string sourceFile = Path.GetDirectoryName(ofn.file);
                    string name = Path.GetFileName(ofn.file);
                    LoadUtils.CopyFolder(sourceFile, path);
                    // Builds the fixed entry file name main.model3.json next to the copied files,
                    // so the role always loads from the same name whatever the picked file was
                    // called. A main.model3.json copied from the folder is replaced by the picked
                    // file, and a picked file of that name is already in place.
                    if (name != "main.model3.json")
                        File.Copy(path + "/" + name, path + "/main.model3.json", true);
                    // Index 0 is used for the new role because the activation below addresses
                    // roles[0] on that assumption.
                    index_RightClick = 0;
                    // Blend shape info has to be built before Instance2Json, so the saved JSON and
                    // the reload in the rendering process already carry the parameter list. A model
                    // that does not load is not imported: its role and copied files go again.
                    if (!InitBlendShape(role))
                    {
                        Live2DRoleData.data.roles.Remove(role);
                        Directory.Delete(path, true);
                        return;
                    }
                    // Saving and reloading happen only after `InitBlendShape` succeeded.
                    Live2DRoleData.Instance2Json();
                    ProcessSender.Instance.DoProcessCall(new FunCall()
                    {
                        Namespace = "AppMain",
                        className = "Live2DRoleData",
                        MethodName = "Json2Instance"
                    });
                    // Activates index 0, which `index_RightClick` was just set to.
                    ProcessSender.Instance.DoProcessCall(new FunCall()
                    {
                        Namespace = "AppMain",
                        className = "RoleManager",
                        MethodName = "ActiveLive2D",
                        parameters = new FunParam[]{
                        new FunParam{
                        IntValue=index_RightClick.ToString(),},}
                    });
                    SetSelected(role.id, role.name);
                    Facade.Instance.SendNotification("switch_role", RoleType.Live2D.ToString() + ":" + role.id);
                    // Starts icon generation; `AutoMapperAnimoji` runs before the coroutine
                    // resumes, and the `loading` flag is set when it starts.
                    StartCoroutine(getIcon(role.icon));
                    AutoMapperAnimoji();
                }
            }
        }
    }
    
    /// <summary>
    /// Returns false when the role's model does not load.
    /// </summary>
    private bool InitBlendShape(Live2DRole role)
    {
        // A null role or empty json path counts as a failed load.
        if(role==null||string.IsNullOrEmpty(role.json))
        {
            return false;
        }
        GameObject go = LoadModelTemp(role.json);
        // LoadModelTemp returns null when the file is missing or fails to load.
        if (go == null)
        {
            return false;
        }
        var cubismModel = go.FindCubismModel();
        var pars = cubismModel.Parameters;
        // Builds parameter info only when none exists, so an existing config keeps its values.
        if(role.runtimeConfigInfo==null||role.runtimeConfigInfo.bsInfo==null||role.runtimeConfigInfo.bsInfo.Count==0)
        {
            role.runtimeConfigInfo = new RuntimeConfig();
            role.runtimeConfigInfo.bsInfo = new List<BsQudongElement>();
            // `mapList` of the new config gets 53 entries, each -1.
            for (int i = 0; i < 53; i++)
            {
                role.runtimeConfigInfo.mapList.Add(-1);
            }
            if (pars!=null&&pars.Length>0)
            {
                for (int i = 0; i < pars.Length; i++)
                {
                    // One element per Cubism parameter, in parameter order. Each gets mesh 0, bias
                    // 0, gain 1, and a range copied from the parameter, so a parameter ranging -30
                    // to 30 gives `min_v` -30 and `max_v` 30.
                    BsQudongElement bsqudongelement = new BsQudongElement();
                    bsqudongelement.idx_mesh = 0;
                    bsqudongelement.idx_bs_in_mesh = i;
                    bsqudongelement.bs_name = pars[i].Id;
                    bsqudongelement.bias = 0;
                    bsqudongelement.gain = 1;
                    bsqudongelement.min_v = pars[i].MinimumValue;
                    bsqudongelement.max_v = pars[i].MaximumValue;
                    role.runtimeConfigInfo.bsInfo.Add(bsqudongelement);
                    
                }
            }
        }
        // The temporary model was needed only to read its parameters.
        GameObject.Destroy(go);
        // Runs on both new and existing configs before returning success.
        Live2DBSMapperUtility.CombiExpression(role.runtimeConfigInfo);
        return true;
    }


    /// <summary>
    /// Returns null when the file is missing or loading throws. In the throwing case, the exception
    /// message is logged.
    /// </summary>
    public static GameObject LoadModelTemp(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }
        try
        {
            return CubismModel3Json.LoadAtPath(path).ToModel().gameObject;

        }
        catch(System.Exception e)
        {
            UnityEngine.Debug.LogError("Load vrm temp error:"+e.Message);
        }
        return null;
    }

    /// <summary>
    /// Auto-maps expressions for `roles[0]`, then saves, reloads, activates index 0 again and sends
    /// `switch_role` for that role.
    /// </summary>
    void AutoMapperAnimoji()
    {
        Live2DBSMapperUtility.AutoMapperAnimoji(Live2DRoleData.data.roles[0]);
        Live2DRoleData.Instance2Json();
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "AppMain",
            className = "Live2DRoleData",
            MethodName = "Json2Instance",
        });
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "ActiveLive2D",
            parameters = new FunParam[]{
                new FunParam{
                    IntValue=0.ToString(),},},
        });
        Facade.Instance.SendNotification("switch_role", RoleType.Live2D.ToString() + ":" + Live2DRoleData.data.roles[0].id);
    }
    /// <summary>
    /// Sets `loading`, waits 0.1 seconds, and requests `genIcon` for the icon path with fixed
    /// vector, bool and float arguments. It then rebuilds the toggles so the icon is read again,
    /// and clears `loading`.
    /// </summary>
    IEnumerator getIcon(string icon)
    {
        loading = true;
        yield return new WaitForSeconds(0.1f);
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "genIcon",
            parameters = new FunParam[]{
                new FunParam{StringValue=icon,},
                new FunParam{Vector3Value=JsonUtility.ToJson(Vector3.up),},
                new FunParam{Vector3Value=JsonUtility.ToJson(Vector3.zero),},
                new FunParam{BoolValue="true",},
                new FunParam{FloatValue=5.ToString(),}}
        });

        LoadToggles();
        loading = false;
    }


}
