// The upload progress animation: while running, the Image on this object cycles through frames.
using UnityEngine;
using UnityEngine.UI;

public class UploadSliderExp : MonoBehaviour
{
    public Sprite[] frames;
    public float frameTime = 0.1f;
    bool playing;
    float t;

    public void StartGif()
    {
        playing = true;
        t = 0;
        Show(0);
    }

    public void EndGif()
    {
        playing = false;
        Show(0);
    }

    void Update()
    {
        if (!playing) return;
        t += Time.deltaTime;
        Show((int)(t / frameTime));
    }

    void Show(int i)
    {
        var image = GetComponent<Image>();
        if (image && frames != null && frames.Length > 0) image.sprite = frames[i % frames.Length];
    }
}
