/*
 * Lists the VRM and MMD roles in VRMRoleData.data.roles as toggles in a scrolling panel and lets
 * the user select, rename, delete, map expressions for and import roles. Every change to the role
 * list is saved with VRMRoleData.Instance2Json, and then a Json2Instance call is sent through
 * ProcessSender; role activation is sent the same way as RoleManager calls. The hover, click and
 * right-click handlers all set index_RightClick, and the delete and expression actions later read
 * it. The chosen role is kept in SceneData.data.cache by id, so that LoadToggles and OnEnable can
 * turn the matching toggle back on.
 */
using AppMain;
using CdMsg;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniGLTF;
using VRM;

public class PanelVRMRoleView : MonoBehaviour
{
    /// <summary>
    /// Parent transform that every role toggle and the upload placeholder are attached to.
    /// </summary>
    public Transform group;
    /// <summary>
    /// Group assigned to each toggle, so that only one role shows as selected.
    /// </summary>
    public ToggleGroup togglegroup;
    public Button addmodel;
    /// <summary>
    /// Passed to each toggle's PropogateDrag, so that dragging on a toggle still scrolls the list.
    /// </summary>
    public ScrollRect scrollView;

    /// <summary>
    /// Position in VRMRoleData.data.roles that the delete and expression actions use. Pointer
    /// enter, left click and right click set it, and an import resets it to 0.
    /// </summary>
    private int index_RightClick;

    private void OnEnable()
    {
        // Runs each time the panel is shown, so the toggle states follow any selection that
        // changed while the panel was hidden.
        SetSelection();
    }

    // Start is called before the first frame update
    void Start()
    {
        LoadToggles();

        addmodel.onClick.AddListener(addModel);
    }

    /// <summary>
    /// 删除toggle
    /// </summary>
    public void RemoveToggle()
    {
        // Both buttons close the box, but only the confirm button deletes. The deletion reads
        // index_RightClick when that button is clicked, not when the box opens.
        messageBox_manager.getDoubleButton("确认删除", "删除【" + VRMRoleData.data.roles[index_RightClick].name + "】 角色将无法恢复", "删除", "取消", delegate {
            DeleteToggle();
            messageBox_manager.Close();
        }, messageBox_manager.Close);
    }

    public void DeleteToggle()
    {
        // Removes the role's folder and everything in it before the entry is dropped, since the
        // folder path is read from the entry.
        if (Directory.Exists(VRMRoleData.data.roles[index_RightClick].dir)) Directory.Delete(VRMRoleData.data.roles[index_RightClick].dir, true);
        VRMRoleData.data.RemoveItem(index_RightClick);
        // The shortened list is written first and only then is Json2Instance requested, so that
        // call reads the list without the deleted role.
        VRMRoleData.Instance2Json();
        ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain", className = "VRMRoleData", MethodName = "Json2Instance" });
        
        // Clamps the index to the shorter list. For example, with 3 roles and index 2 deleted, the
        // count becomes 2 and the index becomes 1. With no roles left it becomes -1.
        if (index_RightClick >= VRMRoleData.data.roles.Count) index_RightClick = VRMRoleData.data.roles.Count - 1;
        
        // After a deletion, the first role is activated and recorded as selected, whichever role
        // was removed. If the list is now empty, the role is hidden.
        if (VRMRoleData.data.roles.Count > 0)
        {
            VRMRole vrmrole = VRMRoleData.data.roles[0];
            ProcessSender.Instance.DoProcessCall(new FunCall
            {
                Namespace = "AppMain",
                className = "RoleManager",
                MethodName = "ActiveVRM",
                parameters = new FunParam[2]
                {
                    new FunParam{ IntValue = "0" },
                    new FunParam{ BoolValue = vrmrole.isMMD.ToString() }
                }
            });
            SetSelected(VRMRoleData.data.roles[0].id, VRMRoleData.data.roles[0].name, VRMRoleData.data.roles[0].isMMD);
            Facade.Instance.SendNotification("switch_role", RoleType.VRM + ":" + VRMRoleData.data.roles[0].id);
        }
        else
        {
            ProcessSender.Instance.DoProcessCall(new FunCall
            {
                Namespace = "AppMain",
                className = "RoleManager",
                MethodName = "SetRoleVisible",
                parameters = new FunParam[1]
                {
                    new FunParam { BoolValue = "False" }
                }
            });
            
        }
        // Rebuilds the toggles so that the deleted role's toggle disappears.
        LoadToggles();

    }

    /// <summary>
    /// 清空面板子项
    /// </summary>
    public void RemoveTogglesInPanelCustom()
    {
        Toggle[] toggles = gameObject.GetComponentsInChildren<Toggle>();
        foreach (var toggle in toggles)
        {
            // DestroyImmediate is used because Destroy waits until the end of the frame. The
            // LoadToggles call that follows, and any GetComponentsInChildren call in the same
            // frame, would otherwise still find the old toggles.
            DestroyImmediate(toggle.gameObject);
        }
    }

    public void ToggleRightClick(int index)
    {
        // The menu actions run later, so the index is stored here for RemoveToggle and
        // MapperAnimoji to read.
        index_RightClick = index;
        RightClickMenu menu = new RightClickMenu();
        menu.InitMenu();
        menu.ShowMenu(Input.mousePosition);
        menu.AddItem("删除", () =>
        {
            RemoveToggle();
        });
        menu.AddItem("表情", () =>
        {
            MapperAnimoji();
        });
    }

    private void MapperAnimoji()
    {
        // Finds the toggle by position, which relies on the Toggle children being in the same
        // order as roles, the order in which LoadToggles creates them.
        VRMRoleData.editingIndex = index_RightClick;
        Toggle[] toggles = gameObject.GetComponentsInChildren<Toggle>();
        if (toggles.Length > 0)
        {
            toggles[index_RightClick].isOn = true;
            // Driving is turned off before expression mapping opens for the chosen role.
            ProcessSender.Instance.DoProcessCall(new FunCall
            {
                Namespace = "",
                className = "AIHandler",
                MethodName = "SetAllDrive",
                parameters = new FunParam[1]
                {
                    new FunParam{ BoolValue = "false" }
                }
            });
            ProcessSender.Instance.DoProcessCall(new FunCall
            {
                Namespace = "AppMain",
                className = "RoleExpManager",
                MethodName = "ActiveExpMapping",
                parameters = new FunParam[2]
                {
                    new FunParam{ IntValue = index_RightClick.ToString() },
                    new FunParam{ StringValue = RoleType.VRM.ToString() }
                }
            });
        }
        // Sent even when there are no toggles, in which case no mapping call was made.
        Facade.Instance.SendNotification("show_ExpMapping", true);
    }

    public void LoadToggles()
    {
        // Clears the old toggles first so that each call leaves exactly one toggle for each role.
        RemoveTogglesInPanelCustom();
        string selectedId = GetSelected();
        for (int i = 0; i < VRMRoleData.data.roles.Count; i++)
        {
            // A copy made for each pass, because the lambdas below capture a variable. If they
            // captured i, they would all see its final value.
            int index = i;
            GameObject newToggle = CustomToggle_manager.get();
            // The toggle is named with the role id, which SetSelection and the restore check at
            // the end of this loop compare with the cached id.
            newToggle.name = VRMRoleData.data.roles[i].id;
            newToggle.transform.SetParent(group, false);
            newToggle.GetComponent<Toggle>().group = togglegroup;
            Transform front = newToggle.transform.Find("front");
            Texture2D texture2D = LoadUtils.loadTexture(VRMRoleData.data.roles[index].icon);
            // If the icon does not load, the toggle keeps its default image. The sprite's pivot is
            // its bottom-left corner.
            if (texture2D)
            {
                Sprite sprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0, 0));
                front.GetComponent<Image>().sprite = sprite;
            }
            newToggle.GetComponentInChildren<InputField>().text = VRMRoleData.data.roles[i].name;
            newToggle.GetComponent<UIExpansion.PropogateDrag>().scrollView = scrollView;

            // Every keystroke saves the whole list and sends a Json2Instance request.
            newToggle.GetComponentInChildren<InputField>().onValueChanged.AddListener((string value) =>
            {
                VRMRoleData.data.roles[index].name = value;
                VRMRoleData.Instance2Json();
                ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain", className = "VRMRoleData", MethodName = "Json2Instance" });
            });

            EventListener.Get(newToggle).onLeftClick = (e) =>
            {
                // ActiveRole takes the clicked index, so a hover before it resumes does not change
                // the role it activates.
                index_RightClick = index;
                StartCoroutine(ActiveRole(index));
                SetSelected(newToggle.name, VRMRoleData.data.roles[index].name, VRMRoleData.data.roles[index].isMMD);
                newToggle.GetComponent<Toggle>().isOn = true;
            };
            EventListener.Get(newToggle).onClick = (e) => { if (e.button == PointerEventData.InputButton.Right) ToggleRightClick(index); };

            // Hover buttons for delete and expressions, sized and placed over the "front" image
            // and hidden until the pointer enters.
            GameObject hoverMask = HoverMaskManager.GetHoverMask(HoverLayout.BotoomCenter, new HoverAction[]
            {
                new HoverAction{ action = delegate {RemoveToggle();}, type = ActionType.Delete },
                new HoverAction{ action = delegate {MapperAnimoji();}, type = ActionType.Animoji }
            });
            hoverMask.transform.SetParent(newToggle.transform, false);
            hoverMask.transform.position = front.position;
            hoverMask.GetComponent<RectTransform>().sizeDelta = front.GetComponent<RectTransform>().sizeDelta;
            hoverMask.SetActive(false);

            EventListener.Get(newToggle).onEnter = (e) =>
            {
                // Hovering makes this toggle's role the one the hover buttons act on.
                index_RightClick = index;
                hoverMask.SetActive(true);
            };

            EventListener.Get(newToggle).onExit = (e) =>
            {
                hoverMask.SetActive(false);
            };

            // Turns the toggle back on if its id matches the cached selection.
            if (!string.IsNullOrEmpty(selectedId) &&
                newToggle.name == selectedId)
            {
                newToggle.GetComponent<Toggle>().isOn = true;
            }
        }
    }
    IEnumerator ActiveRole(int index)
    {
        // Shows the loading mask and waits a frame so the mask can appear before the activation
        // call is sent.
        Facade.Instance.SendNotification("mask_windowLoading", true);
        yield return null;

        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "ActiveVRM",
            parameters = new FunParam[] {
                new FunParam{ IntValue = index.ToString()},
                new FunParam{ BoolValue = VRMRoleData.data.roles[index].isMMD.ToString()}
            }
        });
        Facade.Instance.SendNotification("mask_windowLoading", false);
        // The payload is the enum name joined to the id, such as "VRM:" followed by the role's
        // GUID, even for MMD roles.
        Facade.Instance.SendNotification("switch_role", RoleType.VRM + ":" + VRMRoleData.data.roles[index].id);
    }

    void SetSelected(string id, string roleName, bool isMMD)
    {
        // Records which role is current: the type as an int, the role id (not its position) in
        // roleIndex, and the Custom tab.
        SceneData.data.cache.roleType = isMMD ? (int)RoleType.MMD : (int)RoleType.VRM;
        SceneData.data.cache.roleIndex = id;
        SceneData.data.cache.tabIndex = (int)TabType.Custom;
        SceneData.data.cache.roleName = roleName;
    }

    string GetSelected()
    {
        SceneCache cache = SceneData.data.cache;
        // Returns the cached id only when the cached type is VRM or MMD. Otherwise it returns "",
        // so no toggle is restored.
        if (cache != null &&
            cache.roleType != -1 &&
            !string.IsNullOrEmpty(cache.roleIndex))
        {
            if (cache.roleType == (int)RoleType.VRM ||
                cache.roleType == (int)RoleType.MMD)
            {
                return cache.roleIndex;
            }
        }

        return "";
    }

    /// <summary>
    /// 设置选中
    /// </summary>
    public void SetSelection()
    {
        string existingId = GetSelected();
        Toggle[] toggles = gameObject.GetComponentsInChildren<Toggle>();
        if (toggles.Length > 0)
        {
            for (int i = 0; i < toggles.Length; i++)
            {
                // Each toggle is on only when its name equals the cached id, so all others are
                // turned off.
                toggles[i].isOn = existingId == toggles[i].name;
            }
        }
    }

    public void addModel()
    {
        // 本地对话框
        OpenFileName openFileName = new OpenFileName();
        openFileName.structSize = Marshal.SizeOf(openFileName);
        // Win32 open-file filter: description and pattern pairs separated by \0 and ended by a
        // double \0.
        openFileName.filter = "VRM(*.vrm)\0*.vrm\0\0";
        // Preallocated buffers that the dialog fills in: 256 characters for the full path and 64
        // for the bare file name.
        openFileName.file = new string(new char[256]);
        openFileName.maxFile = openFileName.file.Length;
        openFileName.fileTitle = new string(new char[64]);
        openFileName.maxFileTitle = openFileName.fileTitle.Length;
        // Backslashes are used because the dialog expects a Windows path.
        openFileName.initialDir = FilePath.AssetsPath.Replace('/', '\\');//默认路径  
        openFileName.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008;
        string filePath = "";
        if (LocalDialog.ShowDialog(openFileName, DialogType.Open))
        {
            filePath = openFileName.file;
        }

        // Returns when the dialog is cancelled or no path was chosen.
        if (string.IsNullOrEmpty(filePath)) return;
        StartCoroutine(AddModel(openFileName.file, openFileName.fileTitle));
        
    }

    IEnumerator AddModel(string filePath, string fileName)
    {
        // For "girl.vrm", extension is "vrm" and file is "girl". Cutting 4 characters assumes a
        // three-letter extension with its dot.
        string extension = Path.GetExtension(fileName).Remove(0, 1);
        string file = fileName.Substring(0, fileName.Length - 4);
        var newToggle = UILoadManager.get("UploadingToggleBar");
        newToggle.name = "processObj";
        newToggle.transform.SetParent(group, false);
        // The placeholder bar goes at sibling index 1 while the model is copied.
        newToggle.transform.SetSiblingIndex(1);
        newToggle.GetComponentInChildren<InputField>().text = file;

        // The left-hand part of the UI is disabled until the import ends, and both exit paths turn
        // it back on.
        Facade.Instance.SendNotification("enable_left", false);
        // Waits one frame so the placeholder is drawn before the file copy starts.
        yield return null;
        VRMRole vrmrole = new VRMRole(file, Guid.NewGuid().ToString(), extension);
        // The id passed to the constructor is replaced here with a second fresh GUID.
        vrmrole.id = Guid.NewGuid().ToString();
        VRMRoleData.data.AddItem(vrmrole);
        var path = vrmrole.dir;

        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        // MMD roles copy the whole source folder, while VRM roles copy only the chosen file to
        // vrmrole.vrm.
        if (vrmrole.isMMD)
        {
            LoadUtils.CopyFolder(Path.GetDirectoryName(filePath), path);
        }
        else
        {
            File.Copy(filePath, vrmrole.vrm);
        }
        
        // Index 0 is used as if the new role were first in the list. ActiveVRM and
        // AutoMapperAnimoji rely on AddItem placing it there.
        index_RightClick = 0;
        // Blend shapes are filled in before saving, so the first JSON write already includes them.
        // A VRM that does not load is not imported: its role, files and placeholder go again.
        if (!InitBlendShape(vrmrole))
        {
            // Undoes the import: the entry, the copied folder and the placeholder are removed
            // before the JSON file is ever written.
            VRMRoleData.data.roles.Remove(vrmrole);
            Directory.Delete(path, true);
            Destroy(newToggle);
            Facade.Instance.SendNotification("enable_left", true);
            yield break;
        }
        // Written after InitBlendShape, so the saved JSON already holds the default expression
        // map.
        VRMRoleData.Instance2Json();
        ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain", className = "VRMRoleData", MethodName = "Json2Instance" });
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "ActiveVRM",
            parameters = new FunParam[2]
            {
                new FunParam{ IntValue = index_RightClick.ToString() },
                new FunParam{ BoolValue = vrmrole.isMMD.ToString() }
            }
        });
        SetSelected(vrmrole.id, vrmrole.name, vrmrole.isMMD);
        Facade.Instance.SendNotification("switch_role", RoleType.VRM + ":" + vrmrole.id);
        // Icon generation is started only after ActiveVRM has been sent for the new role.
        StartCoroutine(getIcon(vrmrole.icon));
        Facade.Instance.SendNotification("enable_left", true);
        // Only VRM imports are offered automatic expression mapping. MMD imports end here.
        if (!vrmrole.isMMD)
        {
            //询问
            messageBox_manager.getDoubleButton("导入3D角色模型", "上传成功！\n\n是否要自动匹配面部映射表情？\n在【角色】中可单独更改映射哦～", "一键匹配", "稍后设置", delegate {
                messageBox_manager.Close();
                AutoMapperAnimoji();
                
            }, delegate {
                messageBox_manager.Close();
            });
        }
    }

    /// <summary>
    /// Creates a default expression map for a VRM role only when it has none. It loads a temporary
    /// model to list every blend shape, then destroys it. Returns false when that model does not
    /// load.
    /// </summary>
    private bool InitBlendShape(VRMRole role)
    {
        // MMD roles, and roles without a VRM path, count as success without loading any model.
        if (role == null || string.IsNullOrEmpty(role.vrm) || role.isMMD)
        {
            return true;
        }
        var temp = LoadModelTemp(role.vrm); 
        if (temp == null)
        {
            return false;
        }
        SkinnedMeshRenderer[] smrs = temp.GetComponentsInChildren<SkinnedMeshRenderer>();
        // An existing non-empty bsInfo is kept. The default map is built only when there is none.
        if (role.runtimeConfigInfo == null || role.runtimeConfigInfo.bsInfo == null || role.runtimeConfigInfo.bsInfo.Count == 0)
        {
            role.runtimeConfigInfo = new RuntimeConfig();
            role.runtimeConfigInfo.bsInfo = new List<BsQudongElement>();
            // mapList starts as 53 entries of -1.
            for (int j = 0; j < 53; j++)
            {
                role.runtimeConfigInfo.mapList.Add(-1);
            }
            
            for (int i = 0; i < smrs.Length; i++)
            {
                SkinnedMeshRenderer smr = smrs[i];
            
                if (smr && smr.sharedMesh)
                {
                    for (int j = 0; j < smr.sharedMesh.blendShapeCount; j++)
                    {
                        BsQudongElement element = new BsQudongElement();
                        // idx_mesh is the renderer's position in smrs, so skipped renderers (null,
                        // or without a mesh) leave gaps in the numbering.
                        element.idx_mesh = i;
                        element.idx_bs_in_mesh = j;
                        element.mesh_name = smr.name;
                        element.bs_name = smr.sharedMesh.GetBlendShapeName(j);
                        element.idx_bs_use = 0;
                        element.bias = 0.0f;
                        element.gain = 1.0f;
                        element.min_v = 0.0f;
                        element.max_v = 1.0f;
                        try
                        {
                            // Reads a number between the first "A" and the next "_". For "A12_x",
                            // ss is 0, ee is 3, and "12" gives n = 11, which is stored in
                            // idx_bs_use. If there is no "_" after the "A", or n is 52 or more,
                            // idx_bs_use stays 0. A non-numeric part throws, which is logged
                            // below.
                            if (element.bs_name.Contains("A"))
                            {
                                int ss = element.bs_name.IndexOf("A", 0);
                                int ee = element.bs_name.IndexOf("_", ss);
                                if (ee > 0)
                                {
                                    int n = int.Parse(element.bs_name.Substring(ss + 1, ee - ss - 1)) - 1;
                                    if (n < 52)
                                        element.idx_bs_use = n;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.Log(ex);
                        }
                        role.runtimeConfigInfo.bsInfo.Add(element);
                    }
                }
            }
        }
        // The temporary model is destroyed whether or not a new map was built.
        Destroy(temp);
        return true;
    }

    private void AutoMapperAnimoji()
    {
        // Uses the first role, which is where AddModel expects the new import to be.
        VRMRole vrmrole = VRMRoleData.data.roles[0];
        // The mapping result is saved and reloaded before the role is activated again, so the
        // activation uses the new map.
        VRMBSMapperUtility.AutoMapperAnimoji(vrmrole);
        VRMRoleData.Instance2Json();
        ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain", className = "VRMRoleData", MethodName = "Json2Instance" });
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "ActiveVRM",
            parameters = new FunParam[2]
            {
                new FunParam{ IntValue = "0" },
                new FunParam{ BoolValue = vrmrole.isMMD.ToString() }
            }
        });
        Facade.Instance.SendNotification("switch_role", RoleType.VRM + ":" + VRMRoleData.data.roles[0].id);
    }

    /// <summary>
    /// 使用Unity GLTF插件加载
    /// </summary>
    GameObject LoadModelTemp(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }
        try
        {
            // The extension is lower-cased, so ".VRM" and ".vrm" are treated the same.
            string extentison = System.IO.Path.GetExtension(path).ToLower();
            switch (extentison)
            {
                case ".vrm":
                    ImporterContext importer = new VRMImporterContext();
                    var bytes = System.IO.File.ReadAllBytes(path);
                    importer.ParseGlb(bytes);
                    importer.Load();
                    importer.ShowMeshes();
                    importer.EnableUpdateWhenOffscreen();
                    importer.ShowMeshes();
                    // Only .vrm models are scaled by 6 and moved down by 4.7. .glb models keep
                    // their imported transform.
                    importer.Root.transform.localScale = Vector3.one * 6.0f;
                    importer.Root.transform.localPosition = new Vector3(0f, -4.7f, 0f);
                    return importer.Root;
                case ".glb":
                    ImporterContext modelMain = new ImporterContext();
                    var bytes2 = System.IO.File.ReadAllBytes(path);
                    modelMain.ParseGlb(bytes2);
                    modelMain.Load();
                    modelMain.ShowMeshes();
                    modelMain.EnableUpdateWhenOffscreen();
                    modelMain.ShowMeshes();
                    return modelMain.Root;
                default:
                    Debug.LogWarningFormat("unknown file type: {0}", path);
                    return null;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Load vrm temp error:" + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Waits 0.1 s so the other process can finish activating before it renders the icon into the
    /// given path.
    /// </summary>
    IEnumerator getIcon(string icon)
    {
        yield return new WaitForSeconds(.1f);
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "genIcon",
            parameters = new FunParam[]
            {
                new FunParam{ StringValue = icon },
                new FunParam{ Vector3Value = JsonUtility.ToJson(new Vector3(0, 1, 2)) },
                new FunParam{ Vector3Value = JsonUtility.ToJson(new Vector3(0, -180, 0)) },
                new FunParam{ BoolValue = "false" },
                new FunParam{ FloatValue = "5" }
            }
        });
        // Rebuilds the list so the imported role gets its own toggle. AddModel only added it to
        // the data.
        LoadToggles();
    }
}
