/*
 * Shows one ModelParam on eleven SliderInputField controls and a toggle, and writes user edits
 * back into it. SwitchParam loads a param into the controls with isChangingTab set, so the
 * listeners wired in Start don't write half-loaded values back. ModifyProperty copies every
 * control into the param and raises OnParamChanged. SaveParam writes ParamData to JSON and asks
 * for a reload.
 */
using AppMain;
using CdMsg;
using UnityEngine;
using UnityEngine.UI;

public class PanelParameterDetail : MonoBehaviour
{
    private SliderInputField[] sliderInputs;
    public Toggle tgMoxing;
    public GameObject objMoXing;
    private ModelParam param;
    bool isChangingTab = false;

    public System.Action OnParamChanged;

    // Start is called before the first frame update
    void Start()
    {
        Init();
        tgMoxing.onValueChanged.AddListener((flag) =>
        {
            objMoXing.SetActive(flag);
            ModifyProperty();
        });
        for (int i = 0; i < sliderInputs.Length; i++)
        {
            sliderInputs[i].slider.onValueChanged.AddListener((float v) =>
            {
                ModifyProperty();
            });
        }
    }

    /// <summary>
    /// Loaded lazily so SwitchParam works even if it is called before Start. The array follows the
    /// child hierarchy order, which fixes which index maps to which field.
    /// </summary>
    private void Init()
    {
        if (sliderInputs == null)
        {
            sliderInputs = GetComponentsInChildren<SliderInputField>();
        }

    }

    public void SwitchParam(ModelParam param)
    {
        this.param = param;
        if (param == null)
        {
            return;
        }
        Init();
        isChangingTab = true;
        // Index 6 holds mouth_4, which only counts while the toggle is on; mouth_3 has no slider
        // and is shown as the toggle, which is on when mouth_3 is above zero.
        sliderInputs[0].SetValue(param.hair_1);
        sliderInputs[1].SetValue(param.hair_2);
        sliderInputs[2].SetValue(param.hair_3);
        sliderInputs[3].SetValue(param.mouth_1);
        sliderInputs[4].SetValue(param.jawopen);
        sliderInputs[5].SetValue(param.mouth_2);
        sliderInputs[6].SetValue(param.mouth_4);
        sliderInputs[7].SetValue(param.rotateLR);
        sliderInputs[8].SetValue(param.swingLR);
        sliderInputs[9].SetValue(param.leanForward);
        sliderInputs[10].SetValue(param.leanBack);
        tgMoxing.isOn = param.mouth_3 > 0;
        objMoXing.SetActive(tgMoxing.isOn);
        isChangingTab = false;
    }


    public void ModifyProperty()
    {
        if (isChangingTab)
        {
            return;
        }
        if (param == null)
        {
            return;
        }
        param.hair_1 = sliderInputs[0].GetValue();
        param.hair_2 = sliderInputs[1].GetValue();
        param.hair_3 = sliderInputs[2].GetValue();
        param.mouth_1 = sliderInputs[3].GetValue();
        param.jawopen = sliderInputs[4].GetValue();
        param.mouth_2 = sliderInputs[5].GetValue();
        // With the toggle off, mouth_3 becomes 0 and both slider 6 and mouth_4 are zeroed, so
        // turning the toggle on again starts from 0.
        if (tgMoxing.isOn)
        {
            param.mouth_3 = 1;
            param.mouth_4 = sliderInputs[6].GetValue();
        }
        else
        {
            param.mouth_3 = 0;
            sliderInputs[6].SetValue(0);
            param.mouth_4 = 0;
        }
        param.rotateLR = sliderInputs[7].GetValue();
        param.swingLR = sliderInputs[8].GetValue();
        param.leanForward = sliderInputs[9].GetValue();
        param.leanBack = sliderInputs[10].GetValue();
        OnParamChanged?.Invoke();
    }

    /// <summary>
    /// The JSON is written and modelSetUpdated is set before the Json2Instance call, so the reload
    /// reads the saved values.
    /// </summary>
    public void SaveParam()
    {
        ParamData.Instance2Json();
        ParamData.modelSetUpdated = true;
        ProcessSender.Instance.DoProcessCall(new FunCall() { Namespace = "AppMain", className = "ParamData", MethodName = "Json2Instance" });
    }
}
