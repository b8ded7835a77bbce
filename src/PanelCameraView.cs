/*
 * Shows the current face image from AppMain on a RawImage every frame and offers a reconnect
 * button while no face image is available. LateUpdate hides the image while AIHandler.cur_mode is
 * 1. Otherwise it shows the image and rebuilds the texture through UpdateCamPanel. The reconnect
 * button sends a cross-process call asking AIHandler to switch to the camera index stored in the
 * settings.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PanelCameraView : MonoBehaviour
{
    private bool key_visible = true;
    public static bool isSetCameraSize;
    /// <summary>
    /// Static and assigned in Start, so every instance of this component draws into the RawImage of
    /// whichever instance started last.
    /// </summary>
    private static RawImage camRaw;

    private static Texture2D tex;

    // Use this for initialization
    void Start()
    {
        camRaw = GetComponent<RawImage>();
        
        btnRecon.onClick.AddListener(OnReconCam);
    }

    public Button btnRecon;
    public GameObject textLoading;
    Boolean notified =false;
    // Update is called once per frame
    void LateUpdate()
    {
        // In mode 1 no texture is built, so the last texture stays assigned but hidden.
        if (AIHandler.cur_mode == 1)
        {
            camRaw.enabled = false;
            return;
        }

        camRaw.enabled = key_visible;
        UpdateCamPanel();
    }

    public void UpdateCamPanel()
    {
        // The reconnect button shows only while no face image is returned. The loading text
        // follows the image width, whether or not a face image came back.
        bool isFace = AppMain.AppMain.GetInstance().GetFaceImage(out var faceImage);
        btnRecon.gameObject.SetActive(!isFace);
        textLoading.SetActive(faceImage.width == 16);
        if (isFace)
        {
            try
            {
                tex = new Texture2D(faceImage.width, faceImage.height, TextureFormat.RGB24, false);
                // The raw bytes must match RGB24 at the given size, three bytes per pixel, or
                // LoadRawTextureData throws, and the new texture is destroyed and logged below.
                tex.LoadRawTextureData(faceImage.bytes);
                tex.Apply();
                // The old texture is destroyed only after the new one has loaded, so a failed load
                // keeps the previous frame on screen. Without this step a texture would be left
                // behind on every frame.
                if (camRaw.texture != null)
                {
                    Destroy(camRaw.texture);
                    camRaw.texture = null;
                }

                camRaw.texture = tex;
            }
            catch (Exception e)
            {
                // tex has not been assigned to camRaw yet, so destroying it leaves the displayed
                // texture intact.
                Destroy(tex);
                Debug.LogError(e.ToString());
            }
        }
    }

    void OnReconCam()
    {
        // The call is sent only while a PanelFaceCaptureMediator is registered with the facade;
        // otherwise the click does nothing.
        if (PureMVC.Patterns.Facade.Instance.RetrieveMediator(PanelFaceCaptureMediator.NAME) is
            PanelFaceCaptureMediator panelFaceCaptureMediator)
        {
            int camIndex = AppMain.SettingData.CameraIndex;
            // Parameters travel as strings, so camera index 1 is sent as "1".
            CdMsg.ProcessSender.Instance.DoProcessCall(new CdMsg.FunCall()
            {
                Namespace = "",
                className = nameof(AIHandler),
                MethodName = "SetCamera",
                parameters = new CdMsg.FunParam[]
                {
                    new CdMsg.FunParam()
                    {
                        IntValue = camIndex.ToString()
                    }
                }
            });
        }
    }
}
