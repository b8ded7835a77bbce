/*
 * Start-up panel shown after a login or an auto-login. It shows the user's name, loads the avatar
 * from its URL, launches two companion executables found in folders beside the app's data folder,
 * and asks Unity to quit two seconds later. Start expects UserData.data.user to be non-null, as it
 * is once a login panel has filled it or LoginPanel found a saved user.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Threading;


namespace Login
{
        public class LoginStartUp : MonoBehaviour
        {
                public Image imgAvatar;
                public Text textUserName;
                public Text textLoading;

                void Start()
                {
                        textUserName.text = UserData.data.user.name;
                        StartCoroutine(LoadAvatar(UserData.data.user.avatar));

                       StartProcess();
                       StartCoroutine(Quit(2));
                }

                /// <summary>
                /// Coroutine that downloads the avatar URL into a texture. Only when there is no
                /// network error does it build a sprite covering the whole texture with a centred
                /// pivot. The request is disposed in both cases.
                /// </summary>
                IEnumerator LoadAvatar(string url)
                {
                        UnityWebRequest wr = new UnityWebRequest(url);
                        DownloadHandlerTexture texDl = new DownloadHandlerTexture(true);
                        wr.downloadHandler = texDl;
                        yield return wr.SendWebRequest();
                        int width = 200;
                        int height = 200;
                        if( !wr.isNetworkError )
                        {
                                Texture2D t = new Texture2D( width, height );		
                                t = texDl.texture;
                                Sprite sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
                                imgAvatar.GetComponent<Image>().sprite = sprite;
                        }
                        wr.Dispose();
                }

                /// <summary>
                /// Builds each path as the data folder's parent, then name/name. For example, a
                /// parent of "C:/Game/" and a name N give "C:/Game/N/N". Backslashes are replaced
                /// first so the format yields forward slashes throughout.
                /// </summary>
                void StartProcess(){
                        var parentFolder = (new DirectoryInfo(Path.Combine(Application.dataPath, "..") + "/")).FullName;
                        parentFolder = parentFolder.Replace("\\","/");
                        var menuExe = string.Format("{0}{1}/{1}", parentFolder, "FentaRoVirtualMenu");
                        var viewExe = string.Format("{0}{1}/{1}", parentFolder, "FentaRoVirtualView");
                        UnityEngine.Debug.Log(menuExe + "\n" + viewExe );

                        try{
                                // Starts the view process first, sleeps half a second on the main
                                // thread, then starts the menu process with fixed arguments. An
                                // exception from either start shows the error text, and the quit
                                // coroutine still runs.
                                System.Diagnostics.Process.Start(viewExe);
                         
                                Thread.Sleep(500);
                               System.Diagnostics.Process.Start(menuExe, $"true asddd sadef");
                        }catch{
                                  textLoading.text = "启动遇到错误！";
                        }
                        
                }

                /// <summary>
                /// Quits after the delay whether or not the launch succeeded.
                /// </summary>
                IEnumerator Quit( float time){
                        yield return new WaitForSeconds(time);
                        Application.Quit();
                }
        }
}
