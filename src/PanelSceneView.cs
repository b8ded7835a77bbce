using CdMsg;
using UnityEngine;
using UnityEngine.UI;

// One toggle per backdrop of the View, in ScenesManager's order; turning one on shows that backdrop.
public class PanelSceneView : MonoBehaviour
{
    public Toggle[] toggles;

    void Start()
    {
        int cur = AppMain.SceneData.data.cache.sceneIndex;
        for (int i = 0; i < toggles.Length; i++)
        {
            int index = i;
            if (i == cur) toggles[i].SetIsOnWithoutNotify(true);
            toggles[i].onValueChanged.AddListener(isOn =>
            {
                if (isOn)
                    ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "", className = "ScenesManager", MethodName = "ActiveScene", parameters = new[] { new FunParam { IntValue = index.ToString() } } });
            });
        }
    }
}
