/*
 * PureMVC command that brings up the main application. It loads role, action and config data when
 * the app is split, sends a StartUp call through CdMsg.ProcessSender, then instantiates the UI
 * root and window prefabs and registers one mediator for each panel. Panels are found by name
 * under the window object, so the mediators depend on the prefab's hierarchy. Once all mediators
 * are registered, two notifications set the first layout, and the version check starts as a
 * coroutine on the AppManager instance, because a command is not a MonoBehaviour and cannot run
 * coroutines itself.
 */
using UnityEngine;
using System.Collections;

using ObsaTo;
using PureMVC.Interfaces;
using PureMVC.Patterns;

using AppMain;

public class StartUpCommand : SimpleCommand
{
    public override void Execute(INotification notification)
    {
        // The loading steps run only in split mode, in the order shown; roles are set up before
        // actions.
        if (AppMain.AppMain.GetInstance().IsSplit)  //需要分割
        {
            RoleManager.InitRoles();//切割fbx,初始化角色数据
            ActionManager.init();//切割FBX，出动作数据
            ParamData.Json2Instance();//得到配置的动作
            SceneData.Json2Instance();//场景数据
            HotKeyData.Json2Instance();
            SettingData.Json2Instance();
        }

        // The call target is named by namespace, class and method strings rather than by a direct
        // reference.
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "AppMain",
            className = "AppMain",
            MethodName = "StartUp"
        });


        //创建UIRoot      
        GameObject rootGo = GameObjectUtility.Instance.CreateGameObject("uiprefab/UI_root", null);
        // The root mediator is registered before the window prefab is created under rootGo's
        // transform.
        Facade.RegisterMediator(new UIRootMediator(rootGo));
        GameObject wndGo = GameObjectUtility.Instance.CreateGameObject("uiprefab/Panel_window", rootGo.transform);
        Facade.RegisterMediator(new PanelWindowMediator(wndGo));
        {
            //左边面板
            GameObject leftGo = GameObjectUtility.Instance.FindGameObjectInChildren(wndGo, "Panel_left");
            // The panel lookup searches under wndGo, the window instance created above.
            Facade.RegisterMediator(new PanelLeftMediator(leftGo));
            {
                //上边面板
                GameObject topGo = GameObjectUtility.Instance.FindGameObjectInChildren(wndGo, "Panel_top", false);
                // The nested braces only group code. Every lookup still searches the whole window
                // object, not the left or top panel.
                Facade.RegisterMediator(new PanelTopMediator(topGo));
                {
                    //快捷键展示面板
                    GameObject hotKeyGo = GameObjectUtility.Instance.FindGameObjectInChildren(wndGo, "Panel_display_hotkey");
                    Facade.RegisterMediator(new PanelHotKeyMediator(hotKeyGo));

                    //表情展示面板
                    GameObject faceCaptureGo = GameObjectUtility.Instance.FindGameObjectInChildren(wndGo, "Panel_display_faceCapture", false);
                    Facade.RegisterMediator(new PanelFaceCaptureMediator(faceCaptureGo));

                    //角色展示面板
                    GameObject roleGo = GameObjectUtility.Instance.FindGameObjectInChildren(wndGo, "Panel_display_role", false);
                    Facade.RegisterMediator(new PanelRoleMediator(roleGo));

                    //场景展示面板
                    GameObject sceneGo = GameObjectUtility.Instance.FindGameObjectInChildren(wndGo, "Panel_display_scene", false);
                    Facade.RegisterMediator(new PanelSceneMediator(sceneGo));

                    //创作展示面板
                    GameObject createGo = GameObjectUtility.Instance.FindGameObjectInChildren(wndGo, "Panel_display_create", false);
                    Facade.RegisterMediator(new PanelCreateMediator(createGo));

                    //动作展示面板
                    GameObject actionGo = GameObjectUtility.Instance.FindGameObjectInChildren(wndGo, "Panel_display_action", false);
                    Facade.RegisterMediator(new PanelActionMediator(actionGo));

                    //表情展示面板
                    GameObject expressionGo = GameObjectUtility.Instance.FindGameObjectInChildren(wndGo, "Panel_display_expression", false);
                    Facade.RegisterMediator(new PanelExpressionMediator(expressionGo));

                    //按键--表情映射 展示面板
                    GameObject expMappingGo = GameObjectUtility.Instance.FindGameObjectInChildren(wndGo, "Panel_display_expMapping", false);
                    Facade.RegisterMediator(new PanelExpMappingMediator(expMappingGo));

                    //表情编辑展示面板
                    GameObject editExpressionGo = GameObjectUtility.Instance.FindGameObjectInChildren(wndGo, "Panel_display_editExp", false);
                    Facade.RegisterMediator(new PanelEditExpMediator(editExpressionGo));

                    //设置面板
                    GameObject settingGo = GameObjectUtility.Instance.FindGameObjectInChildren(wndGo, "Panel_Setting", false);
                    Facade.RegisterMediator(new PanelSettingsMediator(settingGo));


                    //截图
                    GameObject screenShotGo = GameObjectUtility.Instance.FindGameObjectInChildren(wndGo, "Panel_display_screenShot", false);
                    Facade.RegisterMediator(new PanelScreenShotMediator(screenShotGo));

                    //虚拟主播
                    GameObject mcnGo = GameObjectUtility.Instance.FindGameObjectInChildren(wndGo, "Panel_display_mcn", false);
                    Facade.RegisterMediator(new PanelMcnMediator(mcnGo));

                    //初始化布局
                    SendNotification("show_facecapture", true);
                    SendNotification("show_defautrole", true);

                    // Depends on AppManager.appAppManager having been set in AppManager.Awake; if
                    // it is still null, this line throws.
                    AppManager.appAppManager.StartCoroutine(BeginCheckAppVersion());
                }
            }
        };
    }

    /// <summary>
    /// Waits on whatever CheckAppVersion returns, so it can run as a coroutine on AppManager.
    /// </summary>
    public IEnumerator BeginCheckAppVersion()
    {
        yield return AppVersionChecker.CheckAppVersion(null);
    }
}
