// A titled slider row; min and max are the slider's range.
using UnityEngine;
using UnityEngine.UI;

public class SliderInputField : MonoBehaviour
{
    public Slider slider;
    public Text title;

    public float min { get => slider.minValue; set => slider.minValue = value; }
    public float max { get => slider.maxValue; set => slider.maxValue = value; }

    public void SetValue(float v) => slider.value = v;
    public float GetValue() => slider.value;
}
