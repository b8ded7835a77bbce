/*
 * Mediates the face-capture settings panel. The constructor wires each control of
 * PanelFaceCaptureView to a handler, then loads saved SettingData values into the controls. Most
 * handlers forward the change as a CdMsg.FunCall through ProcessSender, and several also store it
 * in SettingData. PureMVC notifications show or hide the panel, refill the camera dropdown from a
 * list of names, and toggle the face warning.
 */
using AppMain;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class PanelFaceCaptureMediator : Mediator
{
    public new const string NAME = "PanelFaceCaptureMediator";

    PanelFaceCaptureView View;

    PlayerDataProxy playerData;

    public PanelFaceCaptureMediator(object viewComponent) : base(NAME, viewComponent)
    {
        // The view component must be a GameObject carrying PanelFaceCaptureView; otherwise View or
        // the cast is null and the listener setup below throws.
        View = (ViewComponent as GameObject).GetComponent<PanelFaceCaptureView>();
        playerData = Facade.RetrieveProxy(PlayerDataProxy.NAME) as PlayerDataProxy;

        View.crop.onValueChanged.AddListener(OnCropChanged);
        View.camerashow.onValueChanged.AddListener(OnCameraShowChanged);
        View.cameraIndex.onValueChanged.AddListener(OnCameraChanged);
        View.cameraResolution.onValueChanged.AddListener(OnCameraResolutionChanged);
        View.bodydetect.onValueChanged.AddListener(OnBodyDetectChanged);
        View.autoWink.onValueChanged.AddListener(OnAutoWinkChanged);
        // The transparent toggle drives OnPendantChanged, which switches pendant mode.
        View.transparent.onValueChanged.AddListener(OnPendantChanged);
        View.btnTips.onClick.AddListener(() => { View.tipsPanel.SetActive(true); });
        View.btnDefaultView.onClick.AddListener(OnDefaultView);
        View.tgViewLocker.onValueChanged.AddListener(OnLockerViewChanged);
        View.tgPendantLocker.onValueChanged.AddListener(OnLockerPendantChanged);

        for (int i = 0; i < View.tgEyeLevels.Length; i++)
        {
            // Per-iteration copy so each toggle's closure keeps its own index.
            int index = i;
            View.tgEyeLevels[i].onValueChanged.AddListener((isOn) =>
            {
                // Only the toggle turning on sets the level; the one turning off is ignored.
                if (isOn)
                {
                    SetEyeLevel(index);
                }
            });
        }

        // Resolution, crop and eye toggles are set without notification, so their handlers do not
        // run here. autoWink and camerashow are set through isOn, which fires their handlers when
        // the value changes, sending SetAutoWink or showing the camera panel at startup.
        View.cameraResolution.SetValueWithoutNotify(SettingData.CameraResolutionIndex); // 分辨率
        View.crop.SetIsOnWithoutNotify(SettingData.CropEnable); // 裁切
        View.autoWink.isOn = SettingData.AutoWinkEnable; // 眨眼
        View.camerashow.isOn = SettingData.CameraShowEnable; // 摄像头

        for (int i = 0; i < View.tgEyeLevels.Length; i++) // 眼睛度数
        {
            View.tgEyeLevels[i].SetIsOnWithoutNotify(i == SettingData.EyeLevelIndex);
        }

        // The eye level is pushed once explicitly because its toggles were set silently above.
        SetEyeLevel(SettingData.EyeLevelIndex); // 设置互动数据
    }

    private void OnCropChanged(bool value)
    {
        SettingData.CropEnable = value;

        // The crop state is saved and sent as SetPupilMove's argument.
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "SetPupilMove",
            parameters = new CdMsg.FunParam[]
            {
                new CdMsg.FunParam
                {
                    BoolValue = value.ToString()
                }
            }
        });
    }

    private void OnAutoWinkChanged(bool value)
    {
        SettingData.AutoWinkEnable = value;

        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "SetAutoWink",
            parameters = new CdMsg.FunParam[]
            {
                new CdMsg.FunParam
                {
                    BoolValue = value.ToString()
                },
                new CdMsg.FunParam
                {
                    FloatValue = "5"
                },
                new CdMsg.FunParam
                {
                    FloatValue = "0.175"
                }
            }
        });
    }

    /// <summary>
    /// Body detection is only forwarded; nothing is saved in SettingData, so the constructor does
    /// not restore it.
    /// </summary>
    private void OnBodyDetectChanged(bool value)
    {
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "SetBodyDetect",
            parameters = new CdMsg.FunParam[]
            {
                new CdMsg.FunParam
                {
                    BoolValue = value.ToString()
                }
            }
        });
    }

    private void OnTransparentChanged(bool value)
    {
        // Sends the window transparency, then the opposite value for background visibility:
        // transparent true hides the background.
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "",
            className = "TransparentWindow",
            MethodName = "transparent",
            parameters = new CdMsg.FunParam[]
            {
                new CdMsg.FunParam
                {
                    BoolValue = value.ToString()
                }
            }
        });

        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "",
            className = "BackgroundCanvas",
            MethodName = "SetBkgVisiable",
            parameters = new CdMsg.FunParam[]
            {
                new CdMsg.FunParam
                {
                    BoolValue = (!value).ToString()
                }
            }
        });
    }

    /// <summary>
    /// 小窗开关
    /// </summary>
    /// <param name="value"></param>
    private void OnPendantChanged(bool value)
    {
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "AppMain",
            className = "AppMain",
            MethodName = "SwitchPendantMode",
            parameters = new CdMsg.FunParam[]
            {
                new CdMsg.FunParam
                {
                    BoolValue = value.ToString()
                }
            }
        });
        // Logs the toggle's current state, which equals value when called from the toggle's own
        // event.
        BI.BILog.Instance().LogEvent_WIDGET_MODE_SWITH(View.transparent.isOn);
    }

    /// <summary>
    /// 小窗锁定
    /// </summary>
    /// <param name="value"></param>
    private void OnLockerPendantChanged(bool value)
    {
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "",
            className = "PendantWindow",
            MethodName = "PendantLock",
            parameters = new CdMsg.FunParam[]
            {
                new CdMsg.FunParam
                {
                    BoolValue = value.ToString()
                }
            }
        });
    }

    private void OnCameraShowChanged(bool b)
    {
        // Saved and applied locally only; nothing is sent to the other process.
        SettingData.CameraShowEnable = b;
        View.camPanel.SetActive(b);
    }

    private void OnCameraChanged(int value)
    {
        // The first test is Unity's check that the dropdown still exists. The second skips
        // repeats, so setting the dropdown to the saved index sends nothing.
        if (View.cameraIndex && SettingData.CameraIndex != value)
        {
            SettingData.CameraIndex = value;
            CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
            {
                Namespace = "",
                className = "AIHandler",
                MethodName = "SetCamera",
                parameters = new CdMsg.FunParam[]
                {
                    new CdMsg.FunParam
                    {
                        IntValue = SettingData.CameraIndex.ToString()
                    }
                }
            });
        }
    }

    private void OnCameraResolutionChanged(int value)
    {
        if (View.cameraResolution && SettingData.CameraResolutionIndex != value)
        {
            // Only stored; no call is made here.
            SettingData.CameraResolutionIndex = value;
        }
    }

    private void OnDefaultView()
    {
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "AppMain",
            className = "ViewInteractive",
            MethodName = "ResetView"
        });
    }

    private void OnLockerViewChanged(bool value)
    {
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "AppMain",
            className = "ViewInteractive",
            MethodName = "SetInterabled",
            parameters = new CdMsg.FunParam[]
            {
                new CdMsg.FunParam
                {
                    BoolValue = value.ToString()
                }
            }
        });
    }

    private void SetEyeLevel(int index)
    {
        SettingData.EyeLevelIndex = index;

        // Maps the toggle index evenly onto 0..1: with 5 toggles, index 0 gives 0, 2 gives 0.5 and
        // 4 gives 1.
        float value = (float)index / (View.tgEyeLevels.Length - 1);
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "SetEyeLevel",
            parameters = new CdMsg.FunParam[]
            {
                new CdMsg.FunParam
                {
                    FloatValue = value.ToString()
                }
            }
        });
    }

    // ----------------------------------------------------

    public override void HandleNotification(INotification notification)
    {
        switch (notification.Name)
        {
            case "show_facecapture": // 显示
                // Body must be a bool; any other type throws on the cast.
                View.gameObject.SetActive((bool)notification.Body);
                break;

            case "refresh_cameralist": // 刷新下拉菜单
                // Body is expected to be a List<string>; the as-cast gives null for any other
                // type.
                List<string> showNames = notification.Body as List<string>;
                UpdateDropDownItem(showNames);
                break;

            case "setFaceFullMessage":
                View.SetFaceFullMessage((bool)notification.Body);  // 控制遮挡面板
                break;
        }
    }

    /// <summary>
    /// 刷新下拉菜单
    /// </summary>
    /// <param name="showNames"></param>
    private void UpdateDropDownItem(List<string> showNames)
    {
        // Options are rebuilt from scratch; an empty list leaves the dropdown empty and its
        // selection unchanged.
        View.cameraIndex.options.Clear();

        for (int i = 0; i < showNames.Count; i++)
        {
            Dropdown.OptionData d = new Dropdown.OptionData();
            d.text = showNames[i];
            View.cameraIndex.options.Add(d);
        }

        // refresh picture
        if (showNames.Count > 0)
        {
            int index = SettingData.CameraIndex;

            // A saved camera index outside the new list falls back to 0, which is saved and
            // opened.
            if (index < 0 || index >= showNames.Count)
            {
                index = 0;
                // Trace with saved index 3 and two cameras: index becomes 0, and OnCameraChanged
                // saves 0 and sends SetCamera. Setting value to 0 then reaches OnCameraChanged
                // again if the selection changes, and it returns because the index now matches.
                OnCameraChanged(index);
            }

            View.cameraIndex.value = index;
            View.cameraIndex.captionText.text = showNames[index];
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        // These names must match the case labels in HandleNotification, or that case is never
        // reached.
        List<string> name = new List<string>
        {
            "show_facecapture",
            "refresh_cameralist",
            "setFaceFullMessage",
        };
        return name;
    }

    public override void OnRegister()
    {
    }

    public override void OnRemove()
    {
    }
}
