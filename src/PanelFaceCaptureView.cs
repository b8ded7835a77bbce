/*
 * Holds the face-capture panel's controls for PanelFaceCaptureMediator and, on Start, requests
 * camera data from the other process through ProcessSender.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelFaceCaptureView : MonoBehaviour
{
    public Dropdown cameraIndex;
    public Dropdown cameraResolution;
    public Toggle camerashow;

    public Toggle crop;
    public Toggle bodydetect;
    public Toggle autoWink;
    public Toggle transparent;

    public GameObject camPanel;
    public Button btnTips;
    public GameObject tipsPanel;

    public Button btnDefaultView;
    public Toggle tgViewLocker;
    public Toggle tgPendantLocker;

    public Toggle[] tgEyeLevels;

    public GameObject faceFullTips;

    private void Start()
    {
        GetCamData();
    }

    private void GetCamData()
    {
        CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "GetCameraData"
        });
    }

    public void SetFaceFullMessage(bool faceFull)
    {
        // The tips object shows when faceFull is false and hides when it is true.
        faceFullTips.SetActive(!faceFull);
    }
}
