/*
 * Drives PSD upload and custom role creation on Windows. The user picks a file in a native dialog,
 * the file is sent through HttpHelper, and the reply callback only records a case id or an error
 * in fields. Update then starts a polling coroutine or shows the error. The coroutine polls
 * progress once per frame until the job finishes and downloads the model, face and body files. It
 * then registers the new role and asks another process to load it, rolling back if the load fails.
 * UpLoadingReset and the dialog list keep the buttons, slider and window mask in step.
 */
using CdMsg;
using AppMain;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using BI;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class PanelCreate1View : MonoBehaviour
{
    public Button button_openWeb;
    public static Process C;
    public Text textUpState;
    public Slider sliderProgress;
    public UploadSliderExp sliderHandle;
    public Button btnUpLoad;
    public Button btnCancel;

    string fileTitle;
    /// <summary>
    /// Holds the final progress result, so the download steps read their URLs from it.
    /// </summary>
    private GetProgress resUrl;
    /// <summary>
    /// caseId and errorMsg carry results from the upload callback to Update, which acts on them on
    /// a later frame and clears them so each is handled once.
    /// </summary>
    private string caseId;
    private string errorMsg;

    /// <summary>
    /// Open result dialogs; the window mask is turned off only once this list is empty.
    /// </summary>
    List<GameObject> msgBoxs = new List<GameObject>();
    public void OnClick_openWeb()
    {
        C =System.Diagnostics.Process.Start("https://www.acfun.cn/a/ac20977739");   //浏览器 相关教程
    }

    // Start is called before the first frame update
    void Start()
    {
        // The handler sits on the button's first child: it opens the tutorial page and turns the
        // label text white.
        EventListener.Get(button_openWeb.transform.GetChild(0).gameObject).onClick = delegate (UnityEngine.EventSystems.PointerEventData e) {
            OnClick_openWeb();
            button_openWeb.transform.GetComponentInChildren<Text>().color = Color.white;
        };
        // The native file dialog is wired only for the Windows editor and player. On other
        // platforms the upload button goes straight to role setting.
        if (Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.WindowsPlayer)
        {
            btnUpLoad.onClick.AddListener(SelectAndUpload);
            btnCancel.onClick.AddListener(() =>
            {
                messageBox_manager.getDoubleButton("取消上传", "确定要取消上传文件吗？", "确认",
                    "继续上传", () =>
                    {
                        messageBox_manager.Close();
                        // Stopping coroutines ends any polling or download in progress. Clearing
                        // caseId and the callback keeps a late server reply from starting a new
                        // poll.
                        StopAllCoroutines();
                        UpLoadingReset();
                        caseId = "";
                        HttpHelper.OnDownLoadCompleted = null;
                        BILog.Instance().LogEvent_SHOW_PSD_UPLOAD_BUTTON();
                        Facade.Instance.SendNotification("enable_left", true);
                    }, () =>
                    {
                        messageBox_manager.Close();
                    });
            });
        }
        else
        {
            btnUpLoad.onClick.AddListener(() =>
            {
                Facade.Instance.SendNotification("show_create1", false);
                Facade.Instance.SendNotification("show_roleSetting", true);
            });
        }
    }

    // Update is called once per frame
    void Update()
    {
        // While the panel's CanvasGroup is fully transparent, pending caseId or errorMsg values
        // wait until it is shown again.
        if (gameObject.GetComponent<CanvasGroup>().alpha == 0)
        {
            return;
        }

        if (!string.IsNullOrEmpty(caseId))
        {
            // The field is cleared right after the coroutine starts, so each case id gets one
            // coroutine.
            StartCoroutine(UpProgress(caseId));
            caseId = "";
        }

        if (!string.IsNullOrEmpty(errorMsg))
        {
            UpLoadingError("上传Psd文件失败，请检查文件！\n" + errorMsg, "上传Psd失败：");
            errorMsg = "";
            BIUpdatePsd(false);
        }
    }

    void SelectAndUpload()
    {
        BILog.Instance().LogEvent_CLICK_PSD_UPLOAD_BUTTON();

        // The buttons swap before the dialog opens; a cancelled dialog swaps them back through
        // UpLoadingReset.
        btnUpLoad.gameObject.SetActive(false);
        btnCancel.gameObject.SetActive(true);

        //打开文件选择窗口
        OpenFileName openFileName = new OpenFileName();
        openFileName.structSize = Marshal.SizeOf(openFileName);
        openFileName.filter = "psd(*.psd)\0*.psd\0\0";
        // The file and title buffers are 256 and 64 characters long, and their lengths are passed
        // as the maximum sizes. The chosen path comes back in file.
        openFileName.file = new string(new char[256]);
        openFileName.maxFile = openFileName.file.Length;
        openFileName.fileTitle = new string(new char[64]);
        openFileName.maxFileTitle = openFileName.fileTitle.Length;
        openFileName.initialDir = FilePath.AssetsPath.Replace('/', '\\');
        openFileName.flags = 0x00080000 | 0x00000800 | 0x00001000 | 0x00000008;//OFN_EXPLORER|OFN_PATHMUSTEXIST|OFN_FILEMUSTEXIST|OFN_NOCHANGEDIR
        bool isOpen = LocalDialog.ShowDialog(openFileName, DialogType.Open);
        if (isOpen)
        {
            UploadFile(openFileName.file);
        }
        else
        {
            UpLoadingReset();
        }
    }

    private void UploadFile(string file)
    {
        Debug.Log(file);
        // The display name is the last backslash-separated segment, cut to 13 characters plus
        // "...". For example, "character_model_v2.psd" becomes "character_mod...".
        fileTitle = file.Split('\\').Last();
        if (fileTitle.Length > 13)
        {
            fileTitle = fileTitle.Substring(0, 13) + "...";
        }

        textUpState.text = fileTitle + " 上传进度：" + 0 + "%";
        sliderProgress.value = 0;
        sliderProgress.gameObject.SetActive(true);
        sliderHandle.StartGif();
        // The callback is set before sending, so the server's answer reaches UpProgress(SendPSD,
        // string).
        HttpHelper.OnDownLoadCompleted = UpProgress;
        HttpHelper.SendPsdToServer(file);
        Facade.Instance.SendNotification("enable_left", false);
    }

    // 上传Psd成功反馈
    private void UpProgress(SendPSD psd, string str)
    {
        // Success needs a response whose succ is above zero. On failure the message comes from str
        // when there is no response, otherwise from the response's errorMsg, with a generic text
        // when that is empty. Setting errorMsg leaves the display to Update.
        if (psd != null && psd.data.succ > 0)
        {
            Debug.Log("########### sendpsd success");
        }
        else
        {
            if (psd == null)
            {
                Debug.Log("########### sendpsd fail");
                errorMsg = str;
            }
            else
            {
                Debug.Log("########### sendpsd fail");
                errorMsg = psd.data.errorMsg;
            }

            if (string.IsNullOrEmpty(errorMsg))
            {
                errorMsg = "上传Psd遇到未知错误，请检查文件！";
            }

            return;
        }

        caseId = psd.data.caseId;
        Debug.Log("caseId: " + caseId);
        // A successful response without a case id is treated as a failure as well.
        if (string.IsNullOrEmpty(caseId))
        {
            errorMsg = "caseId为空";
        }
    }

    IEnumerator UpProgress(string caseID)
    {
        // The role and its ids are created up front because its fbx, facetex and bodytex paths
        // serve as the download targets.
        CustomRole newRole = new CustomRole("未命名", Guid.NewGuid().ToString())
        {
            id = Guid.NewGuid().ToString()
        };
        
        GetProgress progress_result;
        
        do
        {
            // getProgress returns its result directly, so the loop makes one request per frame
            // until finished turns positive.
            progress_result = HttpHelper.getProgress(caseID);
            
            if (progress_result.data.succ <= 0)
            {
                Debug.Log("########### psd faild");
                // Code 1 gets the network message. Any other code gets the fix-your-PSD message
                // with the server's error text.
                if (progress_result.code == 1)
                {
                    UpLoadingError("网络不稳定，请在网络条件良好的情况下重新上传吧！\n" + progress_result.data.errorMsg, "网络异常：");
                }
                else
                {
                    UpLoadingError("请按描述修改Psd，然后重新上传试试！\n" + progress_result.data.errorMsg, "系统检测出下列问题，修改后重新上传试试吧！");
                }

                BIUpdatePsd(false);
                yield break;
            }

            if (progress_result.data.percent < 100 && progress_result.data.finished == 0)
            {
                textUpState.text = fileTitle + string.Format(" 上传进度：{0}%", progress_result.data.percent);
                // The slider only moves forward: a report of 40 followed by 35 leaves it at 40.
                if (progress_result.data.percent > sliderProgress.value)
                {
                    sliderProgress.value = progress_result.data.percent;
                }
            }
            // Each poll waits a frame, whatever percent says.
            yield return null;
        } while (progress_result.data.finished <= 0);

        textUpState.text = fileTitle + string.Format(" 上传进度：{0}%", 100);
        sliderProgress.value = 100;
        // A non-empty errorMsg on a finished job is shown as suggestions in a success dialog, not
        // as a failure.
        if (!string.IsNullOrEmpty(progress_result.data.errorMsg))
        {
            UpLoadSuccessMsg(progress_result.data.errorMsg);
        }
                            
        resUrl = progress_result;
        yield return null;

        Debug.Log("########### getprogress fbxUrl: " + progress_result.data.fbxUrl);
        Debug.Log("########### getprogress faceUrl: " + progress_result.data.faceUrl);
        Debug.Log("########### getprogress bodyUrl: " + progress_result.data.bodyUrl);

        // Downloads start two seconds after the job reports finished.
        yield return new WaitForSeconds(2);
        
        // Model, face and body are downloaded in that order, each request disposed once read; any
        // failure stops the rest and no role is added.
        UnityWebRequest uwr =
            new UnityWebRequest(resUrl.data.fbxUrl, "GET");
        uwr.downloadHandler =new DownloadHandlerFile(newRole.fbx);
        yield return uwr.SendWebRequest();
        if (uwr.isNetworkError || uwr.isHttpError)
        {
            Debug.LogError(uwr.error);
            UpLoadingError("上传Psd成功，模型信息有误|请在网络条件良好得情况下手动重新上传试试吧！\n" + uwr.error,
                "下载模型失败：");
            BIUpdatePsd(false);
            uwr.Dispose();
            yield break;
        }
        else
        {
            Debug.Log("File successfully downloaded and saved to " + newRole.fbx);
            uwr.Dispose();

            uwr = new UnityWebRequest(resUrl.data.faceUrl, "GET");
            uwr.downloadHandler =new DownloadHandlerFile(newRole.facetex);
            yield return uwr.SendWebRequest();
            if (uwr.isNetworkError || uwr.isHttpError)
            {
                Debug.LogError(uwr.error);
                UpLoadingError("上传Psd成功，脸部信息有误|请在网络条件良好得情况下手动重新上传试试吧！\n" + uwr.error,
                    "下载脸部贴图失败：");
                BIUpdatePsd(false);
                uwr.Dispose();
                yield break;
            }
            else
            {
                Debug.Log("File successfully downloaded and saved to " + newRole.facetex);
                uwr.Dispose();

                uwr = new UnityWebRequest(resUrl.data.bodyUrl, "GET");
                uwr.downloadHandler =new DownloadHandlerFile(newRole.bodytex);
                yield return uwr.SendWebRequest();
                if (uwr.isNetworkError || uwr.isHttpError)
                {
                    Debug.LogError(uwr.error);
                    UpLoadingError("上传Psd成功，身体信息有误|请在网络条件良好得情况下手动重新上传试试吧！\n" + uwr.error,
                        "下载身体贴图失败：");
                    BIUpdatePsd(false);
                    uwr.Dispose();

                    yield break;
                }
                else
                {
                    Debug.Log("File successfully downloaded and saved to " + newRole.bodytex);
                    uwr.Dispose();

                    textUpState.text = "";
                }
            }
        }

        try
        {
            // The role is saved to JSON before the other process is asked to reload it, and drive
            // is switched off while the new role is activated.
            CustomRoleData.data.AddItem(newRole);
            ModelParam param = ParamData.Json2Instance_default();
            if (param != null)
            {
                newRole.curParam = param.name;
                newRole.modelParams.Add(param);
            }

            CustomRoleData.Instance2Json();


            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = nameof(AppMain),
                className = nameof(CustomRoleData),
                MethodName = nameof(CustomRoleData.Json2Instance)
            });

            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "",
                className = nameof(AIHandler),
                MethodName = nameof(AIHandler.SetAllDrive),
                parameters = new FunParam[] { new FunParam() { BoolValue = "false" } }
            });
            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = nameof(AppMain),
                className = nameof(RoleManager),
                MethodName = nameof(RoleManager.ActiveCustom),
                parameters = new FunParam[] { new FunParam() { IntValue = "0" } }
            }); //0是因为CustomRoleData.data是倒序加载的
            // The other process reports the load through shared memory. An empty string or
            // "succeed" counts as success, and the string is cleared so the next read starts
            // fresh.
            string loadResult = MemoryMapper.ReadString();
            MemoryMapper.StringClear();
            if (!string.IsNullOrEmpty(loadResult) && loadResult != "succeed")
            {
                // Rollback: index 0 is the new role. It is removed, the list is saved and
                // reloaded, the current role is hidden if one exists, and drive is switched back
                // on before the error shows.
                CustomRoleData.data.RemoveItem(0);
                CustomRoleData.Instance2Json();

                ProcessSender.Instance.DoProcessCall(new FunCall()
                {
                    Namespace = nameof(AppMain),
                    className = nameof(CustomRoleData),
                    MethodName = nameof(CustomRoleData.Json2Instance)
                });
                if (RoleManager.roleCurrent != null)
                {
                    ProcessSender.Instance.DoProcessCall(new FunCall()
                    {
                        Namespace = nameof(AppMain),
                        className = nameof(RoleManager),
                        MethodName = nameof(RoleManager.SetRoleVisible),
                        parameters = new FunParam[] { new FunParam() { BoolValue = "False" } }
                    });
                }

                ProcessSender.Instance.DoProcessCall(new FunCall()
                {
                    Namespace = "",
                    className = nameof(AIHandler),
                    MethodName = nameof(AIHandler.SetAllDrive),
                    parameters = new FunParam[] { new FunParam() { BoolValue = "true" } }
                });
                UpLoadingError(
                    "上传Psd成功，身体信息有误|请在网络条件良好得情况下手动重新上传试试吧！\n尝试多次依然失败请在设置中查找我们的联系方式吧！\n" + loadResult,
                    "模型加载失败");
                // A yield break inside try still runs the finally block, so the controls are reset
                // and the left panel is re-enabled.
                yield break;
            }

            // Both ids point at the new role for the views that open next.
            CustomRoleData.createId = newRole.id;
            CustomRoleData.selId = newRole.id;
            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = nameof(AppMain),
                className = nameof(RoleManager),
                MethodName = nameof(RoleManager.genIcon),
                parameters = new FunParam[]
                {
                    new FunParam() { StringValue = newRole.icon },
                    new FunParam() { Vector3Value = JsonUtility.ToJson(Vector3.zero) },
                    new FunParam() { Vector3Value = JsonUtility.ToJson(Vector3.zero) },
                    new FunParam() { BoolValue = "true" },
                    new FunParam() { FloatValue = "5" }
                }
            });
            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "",
                className = nameof(AIHandler),
                MethodName = nameof(AIHandler.SetAllDrive),
                parameters = new FunParam[] { new FunParam() { BoolValue = "true" } }
            });

            // These refresh the role list and switch from this panel to role setting.
            Facade.Instance.SendNotification("refresh_customrole");
            Facade.Instance.SendNotification("show_create1", false);
            Facade.Instance.SendNotification("show_roleSetting", true);
            BIUpdatePsd(true);
        }
        catch (Exception e)
        {
            UpLoadingError(
                "上传Psd成功，身体信息有误|请在网络条件良好得情况下手动重新上传试试吧！\n尝试多次依然失败请在设置中查找我们的联系方式吧！\n" + e.Message,
                "模型加载失败");
            BIUpdatePsd(false);
        }
        finally
        {
            // Runs after success, after a caught exception and after the rollback exit.
            UpLoadingReset();
            Facade.Instance.SendNotification("enable_left", true);
        }
    }

    private void BIUpdatePsd(bool isSuccess)
    {
        BILog.Instance().LogEvent_PSD_UPLOAD(isSuccess);
    }

    // 上传失败
    private void UpLoadingError(string errorMsg, string errorType)
    {
        // Resets the same controls as UpLoadingReset. It then opens a dialog whose two buttons
        // both close it, stop all coroutines and re-enable the left panel.
        textUpState.text = "";
        sliderProgress.value = 0;
        sliderProgress.gameObject.SetActive(false);
        sliderHandle.EndGif();
        btnUpLoad.gameObject.SetActive(true);
        btnCancel.gameObject.SetActive(false);
        BILog.Instance().LogEvent_SHOW_PSD_UPLOAD_BUTTON();

        // Declared before the call, so both callbacks capture the variable and close the dialog
        // that getUpload returned.
        GameObject msgBox = null;
        msgBox = messageBox_manager.getUpload("上传失败", "啊哦，遇到了些小问题呢", errorType, errorMsg, () =>
        {
            HideMsgMask(msgBox);
            StopAllCoroutines();
            Facade.Instance.SendNotification("enable_left", true);
        }, () =>
        {
            HideMsgMask(msgBox);
            StopAllCoroutines();
            Facade.Instance.SendNotification("enable_left", true);
        });
        msgBoxs.Add(msgBox);
    }
    private void UpLoadSuccessMsg(string errorMsg)
    {
        GameObject msgBox = null;
        // Both buttons only close the dialog and re-enable the left panel. Unlike the failure
        // dialog, they leave coroutines running, so downloads go on.
        msgBox = messageBox_manager.getUpload("上传成功", "恭喜，上传成功！", "参考下列系统智能小建议，也许对提升效果有帮助哦！", errorMsg, () =>
        {
            HideMsgMask(msgBox);
            Facade.Instance.SendNotification("enable_left", true);
        }, () =>
        {
            HideMsgMask(msgBox);
            Facade.Instance.SendNotification("enable_left", true);
        });
        msgBoxs.Add(msgBox);
    }
    void HideMsgMask(GameObject msgBox)
    {
        msgBoxs.Remove(msgBox);
        UnityEngine.Object.Destroy(msgBox);

        // The mask is turned off only when the last tracked dialog closes, so stacked dialogs keep
        // it on.
        if (msgBoxs.Count == 0)
        {
            Facade.Instance.SendNotification("mask_window", false);
        }
    }

    /// <summary>
    /// Also called by PanelCreate1Mediator on "reset_create1" and after every end of the progress
    /// coroutine's final stage.
    /// </summary>
    public void UpLoadingReset()
    {
        textUpState.text = "";
        sliderProgress.value = 0;
        sliderProgress.gameObject.SetActive(false);
        sliderHandle.EndGif();
        btnUpLoad.gameObject.SetActive(true);
        btnCancel.gameObject.SetActive(false);
    }
}
