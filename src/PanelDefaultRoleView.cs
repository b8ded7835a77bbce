/*
 * Lists built-in roles as toggles in one flat index sequence. The default roles from RoleManager's
 * path tables come first, followed by RoleManager.defaultCustomRoles. A click activates a role by
 * its flat index through RoleManager.ActiveDefault and caches it as a Default choice under that
 * index. GetSelected maps the cache back to a flat index, so a default custom role chosen by id on
 * the custom panel is also highlighted here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using AppMain;
using AppMain.UIExpansion;
using PureMVC.Patterns;

public class PanelDefaultRoleView : MonoBehaviour {
    public Transform group;
    public ToggleGroup togglegroup;
    public ScrollRect scrollView;
    int index_RightClick;

    void OnEnable()
    {
        SetSelection();
    }

	void Start () {
        LoadToggles();
	}

    /// <summary>
    /// 删除所有待展示的捏脸数据
    /// </summary>
	public void RemoveTogglesInPanelCustom()
    {
        // Without includeInactive, inactive toggles are left in place.
        Toggle[] toggles = GetComponentsInChildren<Toggle>();
        foreach (var toggle in toggles)
        {
            DestroyImmediate(toggle.gameObject);
        }
    }

    public void LoadToggles()
    {
        RemoveTogglesInPanelCustom();
        // The flat index of the cached choice, or -1 if none applies.
        int index = GetSelected();

        //初始化默认角色
        for (int i = 0; i < RoleManager.rolePaths.Length / 2; i++)
        {
            // Row i of the two-column icon table supplies both arguments to
            // AssetsManager.LoadAsset.
            var icontex = AssetsManager.LoadAsset<Texture2D>(RoleManager.roleIconPaths[i,0], RoleManager.roleIconPaths[i, 1]);
            InitRole(i, i == index, RoleManager.roleNames[i], icontex);
        }
        //初始化自定义角色
        var customSelId = GetCustomSelected();
        for (int i = 0; i < RoleManager.defaultCustomRoles.roles.Count; i++)
        {
            // Default custom roles continue the flat sequence. For example, if rolePaths.Length is
            // 6, indexes 0 to 2 are default roles and roles[0] here gets index 3.
            var iFinal = RoleManager.rolePaths.Length / 2 + i;
            var item = RoleManager.defaultCustomRoles.roles[i];
            var icontex = LoadUtils.loadTexture(item.icon, false);
            // Default custom roles are matched by their flat index, which a Default choice made on
            // this panel holds, or by id, which is only read from the cache when it holds a Custom
            // choice.
            InitRole(iFinal, iFinal == index || !string.IsNullOrEmpty(customSelId) && item.id == customSelId, item.name, icontex);
        }
    }

    /// <summary>
    /// Each call gets its own i, so the click closure keeps the right flat index.
    /// </summary>
    private void InitRole(int i, bool isOn, string roleName, Texture2D icontex)
    {
        var newToggle = CustomToggle_manager.get();
        newToggle.transform.SetParent(group, false);//到parent对象的相对位置一样
        newToggle.GetComponent<Toggle>().group = togglegroup;
        if (icontex)
        {
            var sp = Sprite.Create(icontex, new Rect(0, 0, icontex.width, icontex.height), new Vector2(0f, 0f));
            newToggle.transform.Find("front").GetComponent<Image>().sprite = sp;
        }
        newToggle.GetComponent<PropogateDrag>().scrollView = scrollView;

        InputField input = newToggle.transform.Find("InputField").GetComponent<InputField>();
        input.text = roleName;
        // The name field is disabled, and its graphics do not catch raycasts, so built-in names
        // cannot be edited and clicks on them reach the toggle.
        input.enabled = false;
        newToggle.transform.Find("InputField").GetComponent<Image>().raycastTarget = false;
        newToggle.transform.Find("InputField/Text").GetComponent<Text>().raycastTarget = false;

        EventListener.Get(newToggle.gameObject).onLeftClick = (e) =>
        {
            //激活角色
            StartCoroutine(ActiveRole(i));
            // Stores the flat index as a Default choice even for a default custom role.
            // GetSelected parses it back to the same index.
            SetSelected(i.ToString(), roleName);

            newToggle.GetComponent<Toggle>().isOn = true;
        };

        if (isOn)
        {
            newToggle.GetComponent<Toggle>().isOn = true;
        }
    }

    /// <summary>
    /// Activates by flat index through ActiveDefault. "switch_role" then carries Default for
    /// indexes below rolePaths.Length / 2 and Custom otherwise, in both cases followed by the flat
    /// index rather than an id.
    /// </summary>
    IEnumerator ActiveRole(int index)
    {
        Facade.Instance.SendNotification("mask_windowLoading", true);
        //显示/refresh角色的UI
        yield return null;
        ProcessSender.Instance.DoProcessCall(new FunCall{
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "ActiveDefault",
            parameters = new FunParam[] { new FunParam { IntValue = index.ToString() } }
        });
        Facade.Instance.SendNotification("mask_windowLoading", false);

        if (index < RoleManager.rolePaths.Length / 2)
        {
            Facade.Instance.SendNotification("switch_role", RoleType.Default + ":" + index);
        }
        else
        {
            Facade.Instance.SendNotification("switch_role", RoleType.Custom + ":" + index);
        }
    }

    /// <summary>
    /// 选择时记录数据
    /// </summary>
    /// <param name="id"></param>
    private void SetSelected(string id, string roleName)
    {
        // Records the choice on tab 0 together with its display name.
        SceneData.data.cache.roleType = (int)RoleType.Default;
        SceneData.data.cache.roleIndex = id;
        SceneData.data.cache.tabIndex = 0;
        SceneData.data.cache.roleName = roleName;
    }

    /// <summary>
    /// 读取型号选择
    /// </summary>
    private int GetSelected()
    {
        // A Default choice is parsed as a flat index. A Custom choice is looked up by id in
        // defaultCustomRoles and offset, so with rolePaths.Length 6 a match at position 1 returns
        // 4. An unparsable index or an id that is not a default custom role gives -1.
        var cache = SceneData.data.cache;
        if (cache != null
            && cache.roleType != -1
            && !string.IsNullOrEmpty(cache.roleIndex)
        )
        {
            if (cache.roleType == (int)RoleType.Default)
            {
                int idx;
                if (int.TryParse(cache.roleIndex, out idx))
                {
                    return idx;
                }
            }
            else if (cache.roleType == (int)RoleType.Custom)
            {
                int idxf = RoleManager.defaultCustomRoles.roles.FindIndex(f => f.id == cache.roleIndex);
                if (idxf != -1)
                {
                    return idxf + RoleManager.rolePaths.Length / 2;
                }
            }
        }
        return -1;
    }

    private string GetCustomSelected()
    {
        // Returns the cached id only for a Custom choice, otherwise an empty string.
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
        int index = GetSelected();
        Toggle[] toggles = GetComponentsInChildren<Toggle>();
        if (toggles.Length != 0)
        {
            for (int i = 0; i < toggles.Length; i++)
            {
                // Matches by child position, so it relies on the toggles keeping the order
                // LoadToggles created. An index of -1 switches them all off.
                toggles[i].isOn = (index == i);
            }
        }
    }
}
