/*
 * Drives a hotkey panel with two modes, all filled by index from AppMain.HotKeyData.data.models: a
 * compact row of up to five hotkey buttons and a settings grid of up to eight slots. Start caches
 * the fallback icons, wires both toggles, attaches click handlers once in InitHotKey, and then
 * pushes the stored global switch. Clicks, clears and switch changes are sent as CdMsg.FunCall
 * requests through ProcessSender to HotKeyManager or HotKeyData. The expand toggle swaps the two
 * panels, reloads the shown one and resizes the window. OnSwitchRole marks the slots whose hotkey
 * type does not suit the current role.
 */
using System.Linq;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.UI;

public class PanelHotKeyView : MonoBehaviour
{
    public Toggle tgExpand;
    public GameObject hotKeyTitle;
    public GameObject hotKeySettingTitle;
    public Toggle tgGlobalSwitch;
    public Button[] btnsHotKey;
    public GameObject[] objHotKeySettings;
    public GameObject panelHotKey;
    public GameObject panelHotKeySetting;
    public Sprite[] mainKeySprites;

    /// <summary>
    /// Fallback icons taken before InitHotKey puts model icons in place; the Load methods and the
    /// clear handler restore them when no icon is available.
    /// </summary>
    Sprite dfuSprite1;
    Sprite dfuSprite2;
    void Start()
    {
        // Index 1 is the second Image found under the object, so each button and slot needs at
        // least two Images, and each array needs at least one entry.
        dfuSprite1 = btnsHotKey[0].gameObject.GetComponentsInChildren<Image>()[1].sprite;
        dfuSprite2 = objHotKeySettings[0].GetComponentsInChildren<Image>()[1].sprite;

        tgExpand.onValueChanged.AddListener(OnTgExpandChanged);
        tgGlobalSwitch.onValueChanged.AddListener(OnTgGlobalSwitchChanged);
        // The listeners are added before the Init calls, so setting tgGlobalSwitch.isOn inside
        // InitGlobalSwitch can already reach OnTgGlobalSwitchChanged.
        InitHotKey();
        InitGlobalSwitch();
    }
    /// <summary>
    /// True shows the hotkey buttons and hides the settings panel, and false does the reverse;
    /// isSetting is stored as the inverse of value, and only the panel being shown is reloaded.
    /// </summary>
    void OnTgExpandChanged(bool value)
    {
        hotKeyTitle.SetActive(value);
        panelHotKey.SetActive(value);
        hotKeySettingTitle.SetActive(!value);
        panelHotKeySetting.SetActive(!value);
        AppMain.HotKeyData.isSetting = !value;
        if (value)
        {
            LoadHotKeyBtns();
        }
        else
        {
            LoadHotKeySetting();
        }

        // The second argument is 165 scaled, negated when value is true: with scaleRate 1.5 the
        // product 247.5 truncates to 247, giving -247 on true and 247 on false.
        WindowsTools.SetWndSizeWithDefaultPos(0, (value ? -1 : 1) * (int)(165 * AppVar.scaleRate));
    }
    void OnTgGlobalSwitchChanged(bool value)
    {
        AppMain.SettingData.GlobalHotKeyEnable = value;
        // Saves the state first, then forwards it to HotKeyManager.SwitchGlobalHotKey; the flag is
        // sent as bool.ToString text, "True" or "False".
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall() { 
            Namespace = "AppMain",
             className = "HotKeyManager",
              MethodName = "SwitchGlobalHotKey",
               parameters = new CdMsg.FunParam[] { new CdMsg.FunParam() { BoolValue = value.ToString() } }
        });
    }
    void InitGlobalSwitch()
    {
        tgGlobalSwitch.isOn = AppMain.SettingData.GlobalHotKeyEnable;
        // Unity's Toggle raises onValueChanged only when isOn actually changes, so this direct
        // call forwards the saved state even when it was already set; when it did change, the
        // handler runs twice.
        OnTgGlobalSwitchChanged(AppMain.SettingData.GlobalHotKeyEnable);
    }

    /// <summary>
    /// Attaches handlers once per slot and sets the first labels and icons. Only non-null models
    /// get handlers, and models past index 7 are ignored. Each handler reads its slot's sibling
    /// index at click time rather than using i.
    /// </summary>
    void InitHotKey() {
        if (AppMain.HotKeyData.data.models.Count > 0) {
            for (int i = 0; i < AppMain.HotKeyData.data.models.Count; i++)
            {
                var item = AppMain.HotKeyData.data.models[i];
                if (item != null)
                {
                    var tex = LoadUtils.loadTexture(item.icon, false);
                    // Once that many models exist, btnsHotKey needs at least five entries and
                    // objHotKeySettings at least eight.
                    if (i < 8)
                    {
                        if (i < 5)
                        {
                            GameObject btnHotKey = btnsHotKey[i].gameObject;
                            // The button's sibling index is sent as is, so buttons must sit under
                            // their parent in model order; btnHotKey is declared inside the loop,
                            // so each closure keeps its own button.
                            EventListener.Get(btnHotKey).onLeftClick = e =>
                            {
                                CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
                                {
                                    Namespace = "AppMain",
                                    className = "HotKeyManager",
                                    MethodName = "ActiveHotKey",
                                    parameters = new CdMsg.FunParam[] { new CdMsg.FunParam() { IntValue = btnHotKey.transform.GetSiblingIndex().ToString() } }
                                });
                            };

                            // With mainKey "Alt" and keycode "q" this shows "Alt+Q";
                            // LoadHotKeyBtns later writes "Alt + Q", with spaces.
                            btnHotKey.GetComponentInChildren<Text>().text = string.Format("{0}+{1}", AppMain.HotKeyData.data.mainKey, AppMain.HotKeyData.data.models[i].keycode.ToUpper());
                            if (tex)
                            {
                                Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
                                btnHotKey.GetComponentsInChildren<Image>()[1].sprite = sprite;
                            }
                        }
                        GameObject btnHotKeySetting = objHotKeySettings[i];
                        // One is subtracted from the sibling index here, so setting slot 0 must be
                        // its parent's second child, and every slot sits one place after its model
                        // index.
                        EventListener.Get(btnHotKeySetting).onLeftClick = e =>
                        {
                            CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
                            {
                                Namespace = "AppMain",
                                className = "HotKeyManager",
                                MethodName = "ActiveHotKey",
                                parameters = new CdMsg.FunParam[] { new CdMsg.FunParam() { IntValue = (btnHotKeySetting.transform.GetSiblingIndex() - 1).ToString() } }
                            });
                        };

                        
                        btnHotKeySetting.GetComponentInChildren<Text>().text = item.name;
                        if (tex)
                        {
                            Sprite sprite2 = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
                            btnHotKeySetting.GetComponentsInChildren<Image>()[1].sprite = sprite2;
                        }

                        // Clearing empties name, mapId and type in place, so the model stays in
                        // the list and its index is unchanged; the slot then shows dfuSprite2 with
                        // an empty label.
                        btnHotKeySetting.GetComponentInChildren<Button>().onClick.AddListener(()=> {
                            int index = btnHotKeySetting.transform.GetSiblingIndex() - 1;
                            var model = AppMain.HotKeyData.data.models[index];
                            model.name = "";
                            model.mapId = "";
                            model.type = "";

                            AppMain.HotKeyData.data.ClearItemIcon(index);
                            btnHotKeySetting.GetComponentInChildren<Text>().text = "";
                            btnHotKeySetting.GetComponentsInChildren<Image>()[1].sprite = dfuSprite2;

                            // The local Instance2Json runs before the remote Json2Instance call,
                            // and RefreshHotKeyUseless runs last, so the role markers are
                            // recomputed from the emptied type.
                            AppMain.HotKeyData.Instance2Json();
                            CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
                            {
                                Namespace = "AppMain",
                                className = "HotKeyData",
                                MethodName = "Json2Instance"
                            });

                            RefreshHotKeyUseless();
                        });
                    }
                }
            }
        }
    }
    /// <summary>
    /// hotkey开启时
    /// </summary>
    public void LoadHotKeyBtns()
    {
        // Refreshes the first five buttons from the current models and falls back to dfuSprite1
        // when the icon texture does not load; a null model leaves its button as it was.
        if (AppMain.HotKeyData.data.models.Count > 0)
        {
            for (int i = 0; i < AppMain.HotKeyData.data.models.Count; i++)
            {
                if (i < 5) // 最大5个槽位
                {
                    var btnHotKey = btnsHotKey[i].gameObject;
                    var item = AppMain.HotKeyData.data.models[i];
                    if (item != null)
                    {
                        btnHotKey.GetComponentInChildren<Text>().text = string.Format("{0} + {1}", AppMain.HotKeyData.data.mainKey, AppMain.HotKeyData.data.models[i].keycode.ToUpper());
                        var tex = LoadUtils.loadTexture(item.icon, false);
                        if (tex)
                        {
                            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
                            btnHotKey.GetComponentsInChildren<Image>()[1].sprite = sprite;
                        }
                        else
                        {
                            btnHotKey.GetComponentsInChildren<Image>()[1].sprite = dfuSprite1;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// hotkey关闭时
    /// </summary>
    public void LoadHotKeySetting()
    {
        if (AppMain.HotKeyData.data.models.Count > 0)
        {
            for (int i = 0; i < AppMain.HotKeyData.data.models.Count; i++)
            {
                // The same refresh for up to eight setting slots, with the model name as label and
                // dfuSprite2 as the fallback icon.
                if (i < 8 && AppMain.HotKeyData.data.models[i] != null) // 最大8个槽位
                {
                    var item = AppMain.HotKeyData.data.models[i];
                    var tex = LoadUtils.loadTexture(item.icon, false);
                    var btnHotKeySetting = objHotKeySettings[i];

                    btnHotKeySetting.GetComponentInChildren<Text>().text = item.name;
                    if (tex)
                    {
                        Sprite sprite2 = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
                        btnHotKeySetting.GetComponentsInChildren<Image>()[1].sprite = sprite2;
                    }
                    else
                    {
                        btnHotKeySetting.GetComponentsInChildren<Image>()[1].sprite = dfuSprite2;
                    }
                }
            }
        }
    }

    public void RefreshHotKeyUseless()
    {
        int index;
        // A Default role whose index reaches half of rolePaths is treated as Custom. With 10 paths
        // and roleIndex "6", 6 >= 10/2 = 5, so Custom is chosen; with 9 paths, integer division
        // gives 4. A non-numeric roleIndex takes the else branch.
        if (AppMain.SceneData.data.cache.roleType == (int)AppMain.RoleType.Default && int.TryParse(AppMain.SceneData.data.cache.roleIndex, out index) && index >= AppMain.RoleManager.rolePaths.Length / 2)
        {
            OnSwitchRole(AppMain.RoleType.Custom.ToString(), AppMain.SceneData.data.cache.roleIndex);
        } else
        {
            OnSwitchRole(((AppMain.RoleType)AppMain.SceneData.data.cache.roleType).ToString(), AppMain.SceneData.data.cache.roleIndex);
        }
    }

    /// <summary>
    /// Marks a slot by activating its child 3, so every button and setting slot needs at least four
    /// children; roleId matters only in the Live2D branch.
    /// </summary>
    public void OnSwitchRole(string roleType,string roleId) 
    {
        // Every marker is cleared first, so a slot ends up marked only when the branch below flags
        // it for this role.
        foreach (var item in btnsHotKey)
        {
            item.transform.GetChild(3).gameObject.SetActive(false);
        }
        foreach (var item in objHotKeySettings)
        {
            item.transform.GetChild(3).gameObject.SetActive(false);
        }

        // Default, VRM and MMD flag L2dAction slots, and Custom flags both Action and L2dAction. Live2D
        // flags Action slots whose mapId is not "0" and L2dAction slots whose mapId lacks roleId.
        // Any other roleType flags nothing.
        if (roleType == AppMain.RoleType.Default.ToString()) {
            // VRM模型默认
            for (int i = 0; i < AppMain.HotKeyData.data.models.Count && i < 8; i++)
            {
                AppMain.ModelHotKey data = AppMain.HotKeyData.data.models[i];
                
                if (data?.type == AppMain.HotKeyType.L2dAction.ToString())
                {
                    if (i < 5)
                        btnsHotKey[i].transform.GetChild(3).gameObject.SetActive(true);
                    objHotKeySettings[i].transform.GetChild(3).gameObject.SetActive(true);
                }
            }
        }

        else if (roleType == AppMain.RoleType.VRM.ToString() || roleType == AppMain.RoleType.MMD.ToString()) {
            // VRM模型自定义
            for (int i = 0; i < AppMain.HotKeyData.data.models.Count && i < 8; i++)
            {
                AppMain.ModelHotKey data = AppMain.HotKeyData.data.models[i];

                if (data?.type == AppMain.HotKeyType.L2dAction.ToString())
                {
                    if (i < 5)
                        btnsHotKey[i].transform.GetChild(3).gameObject.SetActive(true);
                    objHotKeySettings[i].transform.GetChild(3).gameObject.SetActive(true);
                }
            }
        }

        else if (roleType == AppMain.RoleType.Custom.ToString()) {
            for (int i = 0; i < AppMain.HotKeyData.data.models.Count && i < 8; i++)
            {
                AppMain.ModelHotKey data = AppMain.HotKeyData.data.models[i];

                if (data?.type == AppMain.HotKeyType.Action.ToString())
                {
                    if (i < 5)
                        btnsHotKey[i].transform.GetChild(3).gameObject.SetActive(true);
                    objHotKeySettings[i].transform.GetChild(3).gameObject.SetActive(true);
                }
                else if (data?.type == AppMain.HotKeyType.L2dAction.ToString())
                {
                    if (i < 5)
                        btnsHotKey[i].transform.GetChild(3).gameObject.SetActive(true);
                    objHotKeySettings[i].transform.GetChild(3).gameObject.SetActive(true);
                }
            }
        }

        else if (roleType == AppMain.RoleType.Live2D.ToString()) {
            // L2d模型自定义
            for (int i = 0; i < AppMain.HotKeyData.data.models.Count && i < 8; i++)
            {
                AppMain.ModelHotKey data = AppMain.HotKeyData.data.models[i];

                if (data?.type == AppMain.HotKeyType.Action.ToString())
                {
                    if(data.mapId != "0") {
                        if (i < 5)
                            btnsHotKey[i].transform.GetChild(3).gameObject.SetActive(true);
                        objHotKeySettings[i].transform.GetChild(3).gameObject.SetActive(true);
                    }
                }
                else if (data?.type == AppMain.HotKeyType.L2dAction.ToString())
                {
                    // mapId is "<roleId>:<motion>", so only this role's own motions fit.
                    if (!data.mapId.StartsWith(roleId + ":"))
                    {
                        if (i < 5)
                            btnsHotKey[i].transform.GetChild(3).gameObject.SetActive(true);
                        objHotKeySettings[i].transform.GetChild(3).gameObject.SetActive(true);
                    }
                }
            }
        }
    }
}
