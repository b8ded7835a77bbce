/*
 * Uploads a PSD file picked on Windows and polls the server until it has turned the file into a
 * model. It then downloads the model and two textures into a new folder and points the selected
 * custom role at that folder. SelectAndUpload or StartUpLoad sends the file and registers a
 * callback that only stores caseId or errorMsg; Update turns those into the polling coroutine or
 * an error box on the next frame. The coroutine shows the percent, downloads the files, saves the
 * role and asks handlers through ProcessSender to reload and activate it, rolling back if loading
 * reports an error.
 */
using PureMVC.Patterns;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;
using UnityEngine.Networking;

public class PanelChangePsd : MonoBehaviour
{
    public Text textUpState;
    public Slider sliderProgress;
    public UploadSliderExp sliderHandle;
    public Button btnUpLoad;
    public Button btnCancel;
    /// <summary>
    /// Display name of the chosen file, cut to 13 characters plus "..." and put in front of each
    /// progress text.
    /// </summary>
    private string fileTitle;
    /// <summary>
    /// Final progress result, kept so the download steps read their three URLs from it.
    /// </summary>
    private GetProgress resUrl = null;
    /// <summary>
    /// Set by the send callback and read by Update, which starts polling once and then clears it.
    /// </summary>
    private string caseId;
    /// <summary>
    /// Same hand-off as caseId for failures: Update shows it in an error box and clears it.
    /// </summary>
    private string errorMsg;
    public Action OnPsdChanged;

    // Start is called before the first frame update
    void Start()
    {
        // Both buttons are wired only on the Windows player and editor, where the OpenFileName
        // dialog in SelectAndUpload is used; on other platforms they get no listeners here.
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            btnUpLoad.onClick.AddListener(SelectAndUpload);
            // Cancel asks for confirmation first; the second button only closes the box and lets
            // the upload go on.
            btnCancel.onClick.AddListener(() =>
            {
                messageBox_manager.getDoubleButton("取消上传", "确定要取消上传文件吗？", "确认", "继续上传",
                    () =>
                    {
                        messageBox_manager.Close();
                        // Stopping coroutines ends polling or a running download. Clearing caseId
                        // and the HttpHelper callback keeps a late send result from starting a new
                        // poll after the panel is gone.
                        StopAllCoroutines();
                        btnUpLoad.gameObject.SetActive(true);
                        btnCancel.gameObject.SetActive(false);
                        sliderProgress.value = 0;
                        textUpState.text = "";
                        caseId = "";
                        HttpHelper.OnDownLoadCompleted = null;
                        gameObject.SetActive(false);
                        Facade.Instance.SendNotification("enable_left", true);
                    },
                    () =>
                    {
                        messageBox_manager.Close();
                    }
                );
            });
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Values stored by the callback are acted on here, so the coroutine and the error box
        // start from this component's frame loop. Clearing each one right after keeps it from
        // being handled twice.
        if (!string.IsNullOrEmpty(caseId))
        {
            StartCoroutine(UpProgress(caseId));
            caseId = "";
        }
        if (!string.IsNullOrEmpty(errorMsg))
        {
            UpLoadingError("上传Psd文件失败，请检查文件！\n" + errorMsg, "上传Psd失败：");
            errorMsg = "";
        }
    }

    private void SelectAndUpload()
    {
        btnUpLoad.gameObject.SetActive(false);
        btnCancel.gameObject.SetActive(true);
        // The file and title buffers are 256 and 64 characters long, and those lengths go into
        // maxFile and maxFileTitle, which bounds how much the dialog writes into them.
        OpenFileName openFileName = new OpenFileName();
        openFileName.structSize = Marshal.SizeOf(openFileName);
        // Filter entries are separated by null characters, and the list ends with two of them.
        openFileName.filter = "psd(*.psd)\0*.psd\0\0";
        openFileName.file = new string(new char[256]);
        openFileName.maxFile = openFileName.file.Length;
        openFileName.fileTitle = new string(new char[64]);
        openFileName.maxFileTitle = openFileName.fileTitle.Length;
        openFileName.initialDir = FilePath.AssetsPath.Replace('/', '\\');//默认路径
        //OFN_EXPLORER| OFN_FILEMUSTEXIST| OFN_PATHMUSTEXIST| OFN_NOCHANGEDIR;
        openFileName.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008;

        if (LocalDialog.ShowDialog(openFileName, DialogType.Open))
        {
            fileTitle = openFileName.fileTitle;
            // For example, a 20-character title keeps its first 13 characters and becomes 16
            // characters long with "...".
            if (fileTitle.Length > 13)
            {
                fileTitle = fileTitle.Substring(0, 13) + "...";
            }
            textUpState.text = fileTitle + " 上传进度：0%";
            sliderProgress.value = 0;
            sliderHandle.StartGif();
            // The callback is set before the send so the result reaches UpProgress(SendPSD,
            // string).
            HttpHelper.OnDownLoadCompleted = UpProgress;
            HttpHelper.SendPsdToServer(openFileName.file);
            Debug.Log(openFileName.file);
            return;
        }
        // Reached when the dialog closes without a file: the panel resets, hides and re-enables
        // the left side as if cancelled.
        textUpState.text = "";
        sliderProgress.value = 0;
        btnUpLoad.gameObject.SetActive(true);
        btnCancel.gameObject.SetActive(false);
        gameObject.SetActive(false);
        Facade.Instance.SendNotification("enable_left", true);
    }

    /// <summary>
    /// Same upload start as SelectAndUpload for a file chosen elsewhere, without the dialog and
    /// without the reset for no selection.
    /// </summary>
    public void StartUpLoad(OpenFileName openFileName)
    {
        btnUpLoad.gameObject.SetActive(false);
        btnCancel.gameObject.SetActive(true);
        fileTitle = openFileName.fileTitle;
        if (fileTitle.Length > 13)
        {
            fileTitle = fileTitle.Substring(0, 13) + "...";
        }
        textUpState.text = fileTitle + " 上传进度：0%";
        sliderProgress.value = 0;
        sliderHandle.StartGif();
        HttpHelper.OnDownLoadCompleted = UpProgress;
        HttpHelper.SendPsdToServer(openFileName.file);
        Debug.Log(openFileName.file);
    }

    /// <summary>
    /// Callback for the send result. It succeeds only when psd is non-null with succ above zero. On
    /// failure errorMsg takes the raw string for a null result, or else the server's message, and
    /// falls back to a generic text when that is empty. On success it only stores caseId, or an
    /// error if caseId is empty.
    /// </summary>
    private void UpProgress(SendPSD psd, string str)
    {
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
        if (string.IsNullOrEmpty(caseId))
        {
            errorMsg = "caseId为空";
            return;
        }
    }

    /// <summary>
    /// Message boxes currently open; HideMsgMask clears the window mask once the last one is
    /// removed.
    /// </summary>
    private List<GameObject> msgBoxs = new List<GameObject>();
    /// <summary>
    /// Polls progress for caseID, then downloads and applies the result. A new GUID names the
    /// folder, so each upload writes next to the role's current files rather than over them.
    /// </summary>
    System.Collections.IEnumerator UpProgress(string caseID)
    {
        string newAdress = Guid.NewGuid().ToString();
        string fbxPath = FilePath.DataPath + "/CustomRole/" + newAdress + "/model.fbx";
        string facetexPath = FilePath.DataPath + "/CustomRole/" + newAdress + "/face.png";
        string bodytexPath = FilePath.DataPath + "/CustomRole/" + newAdress + "/body.png";
        GetProgress progress_result;
        bool failed = false;
        do
        {
            progress_result = HttpHelper.getProgress(caseID);
            // Any poll with succ at or below zero stops polling at once and is handled as a
            // failure below.
            if (progress_result.data.succ <= 0)
            {
                failed = true;
                break;
            }
            // Text and slider change only while the upload is unfinished and under 100, and the
            // slider never moves back: polls of 40 then 35 leave it at 40.
            if (progress_result.data.percent < 100 && progress_result.data.finished == 0)
            {
                textUpState.text = fileTitle + string.Format(" 上传进度：{0}%", progress_result.data.percent);
                if (progress_result.data.percent > sliderProgress.value)
                {
                    sliderProgress.value = progress_result.data.percent;
                }
            }
            // Each poll waits a frame, whatever percent says.
            yield return null;
        }
        while (progress_result.data.finished <= 0);

        if (failed)
        {
            AppMain.CustomRoleData.cacheModelAdress = null;
            Debug.Log("########### psd faild");
            // Code 1 picks the network message; any other code shows the server's message as
            // problems to fix in the PSD.
            if (progress_result.code == 1)
            {
                UpLoadingError("网络不稳定，请在网络条件良好的情况下重新上传吧！\n" + progress_result.data.errorMsg, "网络异常：");
            }
            else
            {
                UpLoadingError("请按描述修改Psd，然后重新上传试试！\n" + progress_result.data.errorMsg, "系统检测出下列问题，修改后重新上传试试吧！");
            }
            yield break;
        }

        textUpState.text = fileTitle + string.Format(" 上传进度：{0}%", 100);
        sliderProgress.value = 100;
        // A finished upload can still carry a message; it is shown as suggestions and the download
        // goes on.
        if (!string.IsNullOrEmpty(progress_result.data.errorMsg))
        {
            UpLoadSuccessMsg(progress_result.data.errorMsg);
        }
        resUrl = progress_result;
        yield return null;

        Debug.Log("########### getprogress fbxUrl: " + progress_result.data.fbxUrl);
        Debug.Log("########### getprogress faceUrl: " + progress_result.data.faceUrl);
        Debug.Log("########### getprogress bodyUrl: " + progress_result.data.bodyUrl);

        // Two-second pause after the upload finishes, before the first download starts.
        yield return new WaitForSeconds(2);
        // Downloads run in order model, face, body, each request disposed once read. Any failure
        // aborts, leaves the role unchanged and keeps earlier files in the new folder.
        UnityWebRequest uwr = new UnityWebRequest(resUrl.data.fbxUrl, UnityWebRequest.kHttpVerbGET);
        uwr.downloadHandler = new DownloadHandlerFile(fbxPath);
        yield return uwr.SendWebRequest();

        if (uwr.isNetworkError || uwr.isHttpError)
        {
            AppMain.CustomRoleData.cacheModelAdress = null;
            Debug.LogError(uwr.error);
            UpLoadingError("上传Psd成功，模型信息有误|请在网络条件良好得情况下手动重新上传试试吧！\n" + uwr.error, "下载模型失败：");
            uwr.Dispose();
            yield break;
        }
        else
        {
            Debug.Log("File successfully downloaded and saved to " + fbxPath);
            uwr.Dispose();
        }

        uwr = new UnityWebRequest(resUrl.data.faceUrl, UnityWebRequest.kHttpVerbGET);
        uwr.downloadHandler = new DownloadHandlerFile(facetexPath);
        yield return uwr.SendWebRequest();

        if (uwr.isNetworkError || uwr.isHttpError)
        {
            AppMain.CustomRoleData.cacheModelAdress = null;
            Debug.LogError(uwr.error);
            UpLoadingError("上传Psd成功，脸部信息有误|请在网络条件良好得情况下手动重新上传试试吧！\n" + uwr.error, "下载脸部贴图失败：");
            uwr.Dispose();
            yield break;
        }
        else
        {
            Debug.Log("File successfully downloaded and saved to " + facetexPath);
            uwr.Dispose();
        }

        uwr = new UnityWebRequest(resUrl.data.bodyUrl, UnityWebRequest.kHttpVerbGET);
        uwr.downloadHandler = new DownloadHandlerFile(bodytexPath);
        yield return uwr.SendWebRequest();

        if (uwr.isNetworkError || uwr.isHttpError)
        {
            AppMain.CustomRoleData.cacheModelAdress = null;
            Debug.LogError(uwr.error);
            UpLoadingError("上传Psd成功，身体信息有误|请在网络条件良好得情况下手动重新上传试试吧！\n" + uwr.error, "下载身体贴图失败：");
            uwr.Dispose();
            yield break;
        }
        else
        {
            Debug.Log("File successfully downloaded and saved to " + bodytexPath);
            uwr.Dispose();
        }

        textUpState.text = "";

        // The finally below runs on every exit from this block, including each yield break and the
        // catch, so once the downloads are done the panel is always reset and hidden and
        // "enable_left" is sent.
        try
        {
            // The old address is kept locally for rollback and in cacheModelAdress. The role then
            // points at the new folder and is saved to JSON before Json2Instance is called, so the
            // reload reads the new address.
            var curRole = AppMain.CustomRoleData.data.FindRole(AppMain.CustomRoleData.selId);
            string cacheAdress = curRole.modelAddress;
            AppMain.CustomRoleData.cacheModelAdress = curRole.modelAddress;
            curRole.modelAddress = newAdress;
            AppMain.CustomRoleData.Instance2Json();
            CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall() { Namespace = "AppMain", className = "CustomRoleData", MethodName = "Json2Instance" });
            // Drive is switched off during activation and switched back on in both the success and
            // the rollback path.
            CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall() { Namespace = "", className = "AIHandler", MethodName = "SetAllDrive", parameters = new CdMsg.FunParam[] { new CdMsg.FunParam { BoolValue = "false" } } });
            CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall() { Namespace = "AppMain", className = "RoleManager", MethodName = "ActiveCustom", parameters = new CdMsg.FunParam[] { new CdMsg.FunParam { StringValue = AppMain.CustomRoleData.selId } } });
            // The load result comes back through MemoryMapper: empty or "succeed" counts as
            // success, and anything else is the error text. Clearing it keeps the next read from
            // seeing this result.
            string modelLoadError = MemoryMapper.ReadString();
            MemoryMapper.StringClear();
            if (!string.IsNullOrEmpty(modelLoadError) && modelLoadError != "succeed")
            {
                // Rollback: drive back on, the new folder deleted, the old address restored, saved
                // and reactivated. In one program Json2Instance has replaced the list, so the role is
                // taken from it again.
                curRole = AppMain.CustomRoleData.data.FindRole(AppMain.CustomRoleData.selId);
                CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall() { Namespace = "", className = "AIHandler", MethodName = "SetAllDrive", parameters = new CdMsg.FunParam[] { new CdMsg.FunParam { BoolValue = "true" } } });
                if (System.IO.Directory.Exists(FilePath.DataPath + "/CustomRole/" + curRole.modelAddress))
                {
                    System.IO.Directory.Delete(FilePath.DataPath + "/CustomRole/" + curRole.modelAddress, true);
                }
                curRole.modelAddress = cacheAdress;
                AppMain.CustomRoleData.cacheModelAdress = null;
                AppMain.CustomRoleData.Instance2Json();
                CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall() { Namespace = "AppMain", className = "CustomRoleData", MethodName = "Json2Instance" });
                CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall() { Namespace = "AppMain", className = "RoleManager", MethodName = "ActiveCustom", parameters = new CdMsg.FunParam[] { new CdMsg.FunParam { StringValue = AppMain.CustomRoleData.selId } } });
                UpLoadingError("上传Psd成功，身体信息有误|请在网络条件良好得情况下手动重新上传试试吧！\n" + "尝试多次依然失败请在设置中查找我们的联系方式吧！\n" + modelLoadError, "模型加载失败");
                yield break;
            }
            // On success the icon is regenerated, drive is restored and the role list is
            // refreshed; cacheModelAdress still holds the old address here.
            CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall() { Namespace = "AppMain", className = "RoleManager", MethodName = "genIcon", parameters = new CdMsg.FunParam[] { new CdMsg.FunParam { StringValue = curRole.icon }, new CdMsg.FunParam { Vector3Value = UnityEngine.JsonUtility.ToJson(UnityEngine.Vector3.zero) }, new CdMsg.FunParam { Vector3Value = UnityEngine.JsonUtility.ToJson(UnityEngine.Vector3.zero) }, new CdMsg.FunParam { BoolValue = "true" }, new CdMsg.FunParam { FloatValue = "5" } } });
            CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall() { Namespace = "", className = "AIHandler", MethodName = "SetAllDrive", parameters = new CdMsg.FunParam[] { new CdMsg.FunParam { BoolValue = "true" } } });
            Facade.Instance.SendNotification("refresh_customrole");

            // OnPsdChanged is optional; the yield break still runs the finally block.
            if (OnPsdChanged == null)
            {
                yield break;
            }
            OnPsdChanged();
        }
        catch (Exception e)
        {
            // An exception while applying the model shows a load-failure box; this path does no
            // rollback.
            UpLoadingError("上传Psd成功，身体信息有误|请在网络条件良好得情况下手动重新上传试试吧！\n" + "尝试多次依然失败请在设置中查找我们的联系方式吧！\n" + e.Message, "模型加载失败");
            yield break;
        }
        finally
        {
            textUpState.text = "";
            sliderProgress.value = 0;
            btnUpLoad.gameObject.SetActive(true);
            btnCancel.gameObject.SetActive(false);
            gameObject.SetActive(false);
            Facade.Instance.SendNotification("enable_left", true);
        }
    }

    private void HideMsgMask(GameObject msgBox)
    {
        msgBoxs.Remove(msgBox);
        Destroy(msgBox);
        if (msgBoxs.Count == 0)
        {
            Facade.Instance.SendNotification("mask_window", false);
        }
    }

    /// <summary>
    /// Resets the progress UI and shows a failure box. Both of its buttons close the box, stop
    /// coroutines, re-enable the left side and hide the panel. errorType defaults to the
    /// PSD-problem heading.
    /// </summary>
    private void UpLoadingError(string errorMsg, string errorType = "系统检测出下列问题，修改后重新上传试试吧！")
    {
        textUpState.text = "";
        sliderProgress.value = 0;
        sliderHandle.EndGif();
        btnUpLoad.gameObject.SetActive(true);
        btnCancel.gameObject.SetActive(false);

        // msgBox is declared before the call so the button lambdas capture the variable and see
        // the box once getUpload has returned it.
        GameObject msgBox = null;
        msgBox = messageBox_manager.getUpload("上传失败", "啊哦，遇到了些小问题呢", errorType, errorMsg,
            () =>
            {
                HideMsgMask(msgBox);
                StopAllCoroutines();
                Facade.Instance.SendNotification("enable_left", true);
                gameObject.SetActive(false);
            },
            () =>
            {
                HideMsgMask(msgBox);
                StopAllCoroutines();
                Facade.Instance.SendNotification("enable_left", true);
                gameObject.SetActive(false);
            }
        );
        msgBoxs.Add(msgBox);
    }

    /// <summary>
    /// Shows server suggestions after a successful upload; both buttons only close the box and
    /// leave the download running.
    /// </summary>
    private void UpLoadSuccessMsg(string errorMsg)
    {
        GameObject msgBox = null;
        msgBox = messageBox_manager.getUpload("上传成功", "恭喜，上传成功！", "参考下列系统智能小建议，也许对提升效果有帮助哦！", errorMsg,
            //去修改，修改完重新上传单击
            () => { HideMsgMask(msgBox); },
            //忽略单击
            () => { HideMsgMask(msgBox); }
        );
        msgBoxs.Add(msgBox);
    }
}
