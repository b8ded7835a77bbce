using System.Runtime.InteropServices;
using AppMain;
using CdMsg;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

// Settings of the selected custom role (CustomRoleData.selId): a new PSD through changePsd, and its current
// parameters through parameterDetail, previewed as they change and kept on save.
public class PanelRoleSettingView : MonoBehaviour
{
    public PanelChangePsd changePsd;
    public PanelParameterDetail parameterDetail;
    public Button btnChangePsd;
    public Button btnSave;
    public Button btnExit;

    // False while parameter changes are unsaved.
    [HideInInspector]
    public bool completed = true;

    ModelParam param;
    bool started;

    void Start()
    {
        changePsd.OnPsdChanged = ResetView;
        parameterDetail.OnParamChanged = () =>
        {
            completed = false;
            // Reaches the role only where it lives in this process (single mode); Save reloads it in the View.
            RoleManager.ParamApplyModel(param);
        };
        btnChangePsd.onClick.AddListener(ChangePsd);
        btnSave.onClick.AddListener(Save);
        btnExit.onClick.AddListener(OnExitClick);
        // The first load waits for Start, when the sliders PanelParameterDetail collects are all active.
        started = true;
        ResetView();
    }

    void OnEnable()
    {
        if (started)
            ResetView();
    }

    public void ResetView()
    {
        CustomRole role = CustomRoleData.data.FindRole(CustomRoleData.selId);
        param = role?.modelParams.Find(p => p.name == role.curParam);
        parameterDetail.SwitchParam(param);
        completed = true;
    }

    void ChangePsd()
    {
        var ofn = new OpenFileName
        {
            filter = "psd(*.psd)\0*.psd\0\0",
            file = new string(new char[256]),
            maxFile = 256,
            fileTitle = new string(new char[64]),
            maxFileTitle = 64,
            initialDir = FilePath.AssetsPath.Replace('/', '\\'),
            flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008
        };
        ofn.structSize = Marshal.SizeOf(ofn);
        if (!LocalDialog.ShowDialog(ofn, DialogType.Open))
            return;
        changePsd.gameObject.SetActive(true);
        // PanelChangePsd frees the left menu when it is done.
        Facade.Instance.SendNotification("enable_left", false);
        changePsd.StartUpLoad(ofn);
    }

    void Save()
    {
        parameterDetail.SaveParam();
        CustomRoleData.Instance2Json();
        ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain", className = "CustomRoleData", MethodName = "Json2Instance" });
        // The View applies a custom role's parameters when it loads the role.
        ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain", className = "RoleManager", MethodName = "ActiveCustom", parameters = new[] { new FunParam { StringValue = CustomRoleData.selId } } });
        // In one process the reload above replaced the role objects.
        ResetView();
    }

    public void OnExitClick()
    {
        if (completed)
        {
            Exit();
            return;
        }
        messageBox_manager.getDoubleButton("取消设置", "参数未保存，确定返回？", "确定", "取消", () =>
        {
            messageBox_manager.Close();
            CustomRoleData.Json2Instance();
            ResetView();
            RoleManager.ParamApplyModel(param);
            Exit();
        }, messageBox_manager.Close);
    }

    // Back to the custom role list.
    void Exit()
    {
        completed = true;
        Facade.Instance.SendNotification("refresh_customrole");
        Facade.Instance.SendNotification("set_left", 1);
        Facade.Instance.SendNotification("set_role", 1);
    }
}
