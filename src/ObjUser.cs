using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// The signed-in user's name and avatar (Login.UserData) in the left menu.
public class ObjUser : MonoBehaviour
{
    public Text textName;
    public Image imgAvatar;

    void Start()
    {
        // A split Menu has not run AppMain.StartUp, which loads it in the View.
        if (Login.UserData.data == null)
            Login.UserData.Json2Instance();
        Login.User user = Login.UserData.data.user;
        if (user == null)
            return;
        textName.text = user.name;
        StartCoroutine(LoadAvatar(user.avatar));
    }

    IEnumerator LoadAvatar(string url)
    {
        var texDl = new DownloadHandlerTexture(true);
        var wr = new UnityWebRequest(url) { downloadHandler = texDl };
        yield return wr.SendWebRequest();
        if (!wr.isNetworkError && !wr.isHttpError && texDl.texture)
            imgAvatar.sprite = Sprite.Create(texDl.texture, new Rect(0, 0, texDl.texture.width, texDl.texture.height), new Vector2(0.5f, 0.5f));
    }
}
