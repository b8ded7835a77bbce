/*
 * Turns the three buttons into calls on ScreenShotManager in the other process, and swaps the
 * record and stop buttons so only one shows at a time.
 */
using CdMsg;
using UnityEngine;
using UnityEngine.UI;

// Screenshot and recording through the View's ScreenShotManager. After a stop, btnRecord waits for enable_record.
public class PanelScreenShotView : MonoBehaviour
{
    public Button btnScreenShot;
    public Button btnRecord;
    public Button btnStopRecord;
    public Text textPath;

    void Start()
    {
        btnScreenShot.onClick.AddListener(() =>
        {
            Call("ScreenShot");
            // ScreenShot leaves the file's path in the shared string.
            textPath.text = MemoryMapper.ReadString();
            MemoryMapper.StringClear();
        });
        btnRecord.onClick.AddListener(() =>
        {
            Call("ScreenRecordStart");
            btnRecord.gameObject.SetActive(false);
            btnStopRecord.gameObject.SetActive(true);
        });
        btnStopRecord.onClick.AddListener(() =>
        {
            // Disabled before the end call, so a new recording cannot start until the mediator
            // handles enable_record.
            btnRecord.interactable = false;
            btnStopRecord.gameObject.SetActive(false);
            btnRecord.gameObject.SetActive(true);
            Call("ScreenRecordEnd");
        });
    }

    static void Call(string method)
    {
        ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "", className = "ScreenShotManager", MethodName = method });
    }
}
