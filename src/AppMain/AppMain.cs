/*
 * Runs startup, per-frame camera polling, in-window hotkeys, scene caching and shutdown for one
 * scene object, reached through GetInstance. IsSplit selects when App.Launcher runs: in Awake when
 * the command line passes a true flag and a UIProcess exists, or in Start when the app is not
 * split. Work is passed to other handlers with CdMsg.ProcessSender calls, and results come back as
 * strings or structs through MemoryMapper. Views are updated through PureMVC notifications.
 * StartUp loads the data and restores the cached scene, and AppQuit writes that cache back before
 * the process is killed.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace AppMain
{
    public class AppMain : MonoBehaviour
    {
        /// <summary>
        /// Set lazily by GetInstance, which stays null if no AppMain is in the scene.
        /// </summary>
        static AppMain instance;
        public bool IsSplit = false;
        /// <summary>
        /// 摄像头是否初始化
        /// </summary>
        bool initCam=false;
        [HideInInspector]
        public bool isPendantMode = false;
        [HideInInspector]
        public bool isStart = false;
        [HideInInspector]
        public bool camError = false;
        [HideInInspector]
        public bool notified = false;
        public FaceImage image;
        [HideInInspector]
        public string roleType;

        public static AppMain GetInstance()
        {
            if (instance == null)
            {
                instance = FindObjectOfType<AppMain>();
            }
            return instance;
        }

        private void Awake()
        {
            Debug.Log("AppMain Awake new!");
            // bool.TryParse accepts only "true" or "false" in any letter case, so "app.exe true"
            // starts the app and "app.exe 1" does not.
            isStart = CheckCmdArgs();
            if (IsSplit && isStart && UIProcess.GetInstance() != null)
            {
                App.Launcher();
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            if (!IsSplit)
            {
                App.Launcher();
            }
            // From here on, every role change updates roleType and, in split mode, the peer
            // process as well.
            RoleManager.OnRoleTypeChanged += SetRoleType;
            HttpHelper.SetValidation();
        }

        // Update is called once per frame
        void Update()
        {
            // In split mode the camera image is polled only in the process that has a UIProcess.
            if (!IsSplit || UIProcess.GetInstance() != null)
            {
                GetFaceImage();
            }

            UpdatePendant();
        }

        private void OnApplicationQuit()
        {
            if (!IsSplit)
            {
                // In split mode this shutdown path is skipped, and MemoryMapper and the cache are
                // left as they are.
                MemoryMapper.Clear();
                AppQuit();
            }
        }

        private void OnGUI()
        {
            // The hotkeys are checked here only when global hotkeys are off and hotkey data is
            // loaded; the configured modifier must be held while the second key goes down.
            if (UIProcess.GetInstance() != null && !SettingData.GlobalHotKeyEnable && HotKeyData.data != null)
            {
                if ((HotKeyData.data.mainKey == MainKeyType.Alt.ToString() && (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))) ||
                (HotKeyData.data.mainKey == MainKeyType.Ctrl.ToString() && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))) ||
                (HotKeyData.data.mainKey == MainKeyType.Shift.ToString() && (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))) ||
                (HotKeyData.data.mainKey == MainKeyType.Enter.ToString() && Input.GetKey(KeyCode.Return) || HotKeyData.data.mainKey == MainKeyType.Space.ToString() && Input.GetKey(KeyCode.Space)))
                {

                    if (Input.anyKeyDown && Event.current != null && Event.current.isKey)
                    {
                        // The lowercased KeyCode name is the lookup key, so pressing A gives "a"
                        // and the top-row 1 gives "alpha1".
                        string str = Event.current.keyCode.ToString().ToLower();
                        int index = HotKeyData.data.keysListener.IndexOf(str);
                        if (index != -1)
                        {
                            ActiveHotKey(index);
                        }
                    }
                }
            }
        }

        public void ActiveHotKey(int index)
        {
            // The hotkey's position in keysListener is sent as a string to
            // HotKeyManager.ActiveHotKey.
            CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall
            {
                Namespace = "AppMain",
                className = "HotKeyManager",
                MethodName = "ActiveHotKey",
                parameters = new CdMsg.FunParam[] { new CdMsg.FunParam{IntValue=index.ToString() } }
            });
        }
        /// <summary>
        /// 检查参数是否合法,
        /// </summary>
        /// <returns></returns>
        private bool CheckCmdArgs()
        {
            //获取程序的命令行数组参数
            string[] arges = Environment.GetCommandLineArgs();
            bool startup;
            if (arges.Length >= 2 && bool.TryParse(arges[1], out startup) && startup)//默认第一行数据是文件路径
            {
                return true;
            }
            else
            {
                Debug.LogError("Command line args error.");
                return false;
            }
        }

        /// <summary>
        /// 启动预设置
        /// </summary>
        public void StartUp()
        {
            Debug.Log("Start up.");
            // Roles and actions are set up before the JSON data loads, and ActiveSceneCache runs
            // last because it reads SceneData.data and the role lists.
            RoleManager.InitRoles();
            ActionManager.init();
            ParamData.Json2Instance();
            SceneData.Json2Instance();
            HotKeyData.Json2Instance();
            RoleTransJson.Json2Instance();
            Login.UserData.Json2Instance();
            SettingData.Json2Instance();
            ActiveSceneCache();
        }

        /// <summary>
        /// 退出程序
        /// </summary>
        public void AppQuit()
        {
            // The cache is saved before the graph is released and the process is killed.
            SaveSceneCache();
            ActionManager.Release();
            if (ScreenShotManager.GetInstance().isRecording)
            {
                ScreenShotManager.GetInstance().ScreenRecordEnd();
                // An active recording is ended first and given 3 seconds before the process is
                // killed; otherwise the kill comes on the next coroutine step.
                StartCoroutine(Close(3));
            }
            else
            {
                StartCoroutine(Close(0));
            }
        }

        IEnumerator Close(float time)
        {
            yield return new WaitForSeconds(time);
            // Kill ends the process at once, so Unity's normal quit sequence does not run after
            // this point.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        public void QualitySetting(int value)
        {
            QualitySettings.antiAliasing = value;
        }

        public void FpsSetting(int value)
        {
            Application.targetFrameRate = value;
        }

        public void ResolutionSetting(int width, int height)
        {
            WindowsTools.ShowWindow(WindowsTools.ThisWnd, (int)WindowsTools.WindowShowStyle.ShowNormal);//这行代码用于恢复最大化窗口到原始状态（或者默认状态）。
            // For a 1280 by 720 request the window becomes 1280 by 756.
            WindowsTools.SetWndSizeWithCurPos(width, height + 36); //36是工具栏高度
        }

        /// <summary>
        /// 获取摄像头名称(PureMVC框架_发送)
        /// </summary>
        private void GetCamNames()
        {
            // The camera list is fetched only once; an empty reply leaves initCam false, so a
            // later call tries again.
            if (initCam)
                return;
            CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall
            {
                Namespace = "",
                className = "AIHandler",
                MethodName = "GetCameraData"
            });
            // The reply is read back through MemoryMapper right after the call and then cleared,
            // so the next reply can't reuse it.
            string str = MemoryMapper.ReadString();
            MemoryMapper.StringClear();

            if (!string.IsNullOrEmpty(str))
            {
                List<string> list = new List<string>();
                if (str.Contains("$/$,$_"))
                {
                    // "A$/$,$_B" gives ["A", "B"]; a reply without the separator becomes a
                    // one-item list.
                    list = str.Split(new string[] { "$/$,$_" }, StringSplitOptions.None).ToList();
                }
                else
                {
                    list = new List<string> { str };
                }
                Facade.Instance.SendNotification("refresh_cameralist", list);//刷新摄像头列表
                initCam = true;
            }
        }

        /// <summary>
        /// 获取摄像头名称(PureMVC框架_接收)
        /// </summary>
        public void SetCamNames(string str)
        {
            // Parses a pushed camera list the same way as GetCamNames, but leaves initCam as it
            // is.
            if (!string.IsNullOrEmpty(str))
            {
                List<string> list;
                if (str.Contains("$/$,$_"))
                {
                    list = str.Split(new string[] { "$/$,$_" }, StringSplitOptions.None).ToList();
                }
                else
                {
                    list = new List<string> { str };
                }
                Facade.Instance.SendNotification("refresh_cameralist", list);//刷新摄像头列表
            }
        }

        public void SetFaceFullMessage(bool faceFull)
        {
            Facade.Instance.SendNotification("setFaceFullMessage", faceFull);
            CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall
            {
                Namespace = "",
                className = "AIHandler",
                MethodName = "GetFaceFullMessageFromMenu"
            });
        }

        private void GetFaceImage()
        {
            try
            {
                // Any failed read or an exception sets camError; for example, an image 8 pixels
                // wide counts as a camera fault.
                image = MemoryMapper.Read<FaceImage>(0);
                camError = image.bytes.Length == 0 || image.width < 10;
            }
            catch(Exception e)
            {
                camError = true;
                Debug.LogError(e.ToString());
            }

            if (camError)
            {
                // notified shows the dialog once for each run of failures, and the first good
                // frame resets it so the next failure shows it again.
                if (!notified)
                {
                    messageBox_manager.getOneButton("摄像头异常，请检查连接，点确定重连", "确定", () =>
                    {
                        var facade = Facade.Instance;
                        var mediator = facade.RetrieveMediator("PanelFaceCaptureMediator");
                        int index = SettingData.CameraIndex;
                        // Confirming asks AIHandler.SetCamera to reopen the camera at the saved
                        // CameraIndex.
                        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall
                        {
                            Namespace = "",
                            className = "AIHandler",
                            MethodName = "SetCamera",
                            parameters=new CdMsg.FunParam[] { new CdMsg.FunParam { IntValue = index.ToString() } }
                        });
                        messageBox_manager.Close();
                    });
                    notified = true;
                }
            }
            else
            {
                notified = false;
            }
        }

        public bool GetFaceImage(out FaceImage faceImage)
        {
            // image keeps its last value when a read throws, so the returned bool, not the image,
            // tells whether the latest poll worked.
            faceImage = image;
            return !camError;
        }

        /// <summary>
        /// 激活上次使用的场景
        /// </summary>
        private void ActiveSceneCache()
        {
            SceneCache cache = SceneData.data.cache;
            if (cache != null)
            {
                // Role codes: 0 is a default role by numeric index, 1 is a custom role, 2 is
                // Live2D by id, and 3 or 4 is VRM, where 4 sets the VRM flag.
                if (cache.roleType != -1 && !string.IsNullOrEmpty(cache.roleIndex))
                {
                    int index;
                    if (cache.roleType == 0 && int.TryParse(cache.roleIndex, out index))
                    {
                        RoleManager.ActiveDefault(index);
                    }
                    else if (cache.roleType == 1)
                    {
                        if (RoleManager.IsDefaultCustom(cache.roleIndex))
                        {
                            RoleManager.ActiveCustomDefault(cache.roleIndex);
                        }
                        else
                        {
                            RoleManager.ActiveCustom(cache.roleIndex);
                        }
                    }
                    else if (cache.roleType == 2)
                    {
                        // If no role has the cached id, FindIndex gives -1, and that value is
                        // passed on.
                        RoleManager.ActiveLive2D(Live2DRoleData.data.roles.FindIndex(f => f.id == cache.roleIndex));
                    }
                    else if (cache.roleType == 3 || cache.roleType == 4)
                    {
                        RoleManager.ActiveVRM(VRMRoleData.data.roles.FindIndex(f => f.id == cache.roleIndex), cache.roleType == 4);
                    }
                    // Runs for every code other than -1, even when no branch activated a role; for
                    // example, roleType 0 with roleIndex "abc" still sets the type.
                    SetRoleType((RoleType)(cache.roleType));
                }
                Camera cam = Camera.main;
                if (cam != null)
                {
                    cam.orthographic = cache.camIsOrt;
                    cam.transform.position = cache.camPos;
                    cam.transform.rotation = cache.camRot;
                    cam.orthographicSize = cache.camSize;
                }

                // The 2D view mode follows whether the camera is orthographic.
                ViewInteractive.GetInstance().is2D = cache.camIsOrt;
                ScenesManager.ActiveScene(cache.sceneIndex);
            }
        }

        /// <summary>
        /// 保存场景缓存
        /// </summary>
        public void SaveSceneCache()
        {
            SceneCache cache = SceneData.data.cache;
            if (cache == null)
            {
                cache = new SceneCache();
                SceneData.data.cache = cache;
            }
            // GetRoleInfo gives the role index string and sets its type code through the out
            // parameter.
            cache.roleIndex = RoleManager.GetRoleInfo(out int type);
            cache.tabIndex = (int)RoleManager.CurTabIndex;
            cache.roleType = type;
            cache.camIsOrt = Camera.main.orthographic;
            cache.camPos = Camera.main.transform.position;
            cache.camRot = Camera.main.transform.rotation;
            cache.camSize = Camera.main.orthographicSize;
            cache.sceneIndex = ScenesManager.curIndex;
            // Both the scene cache and the role transforms are written to JSON here.
            SceneData.Instance2Json();
            RoleTransJson.Instance2Json();

        }

        public void SetRoleType(RoleType type)
        {
            roleType = type.ToString();
            if (IsSplit && !string.IsNullOrEmpty(roleType))
            {
                // The peer process receives the name in CurRoleType, which only stores it and
                // sends nothing back, so the two processes don't call each other in a loop.
                CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall
                {
                    Namespace="AppMain",
                    className="AppMain",
                    MethodName="CurRoleType",
                    parameters=new CdMsg.FunParam[] {new CdMsg.FunParam{StringValue=roleType } }
                });
            }
        }

        public void CurRoleType(string type)
        {
            roleType = type;
        }

        public void SwitchPendantMode(bool value)
        {
            isPendantMode = value;
            // Turning the mode on only sets the flag, and Update then refreshes the pendant window
            // every frame; turning it off closes it at once.
            if (!value)
            {
                PendantWindow.PendantOff();
            }
        }

        private void UpdatePendant()
        {
            if (isPendantMode)
            {
                PendantWindow.PendantRefresh();
            }
        }

        public void EnableScreenRecord()
        {
            Facade.Instance.SendNotification("enable_record");
        }
    }

}
