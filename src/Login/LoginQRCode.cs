/*
 * QR code login panel. Each time it is enabled, it fetches a new QR image and token, shows them,
 * and starts an async wait for the scan result. A successful scan shows a mask and starts an async
 * wait for acceptance. An accepted login fills in and saves the user, then switches to the
 * start-up panel. qrToken holds the token of the current code, and each async step compares its
 * own token to it after awaiting, so replies for a replaced code, or arriving after the panel was
 * disabled, are dropped. Errors appear on a button that retries when clicked.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using UnityEngine.UI;


namespace Login
{
        public class LoginQRCode : MonoBehaviour
        {

                public Image imgQR ;
                public GameObject ObjQRMask;
                public Button btnQRError;
                public Text btnQRErrorText;
                public Toggle tgAutoLogin;
                public Button btnBackVer;
                public Button btnProtocol;
                public GameObject objVerCode;
                public GameObject objStartUp; 
                /// <summary>
                /// Null while the panel is disabled; set by RefreshQR once a code has been fetched.
                /// </summary>
                string qrToken;

                /// <summary>
                /// Runs on every activation, including a switch back from the verification-code
                /// panel, so each visit requests a new code.
                /// </summary>
                void OnEnable(){
                        RefreshQR();
                }

                /// <summary>
                /// Clearing the token makes scan and accept handlers still pending for the old code
                /// return at their token check.
                /// </summary>
                void OnDisable(){
                        qrToken = null;
                }

                void Start()
                {
                        // The error button doubles as a retry: it hides itself and fetches a new
                        // code.
                        btnQRError.onClick.AddListener(()=>{
                               HideErrorMsg();                       
                               RefreshQR();
                        });

                         btnBackVer.onClick.AddListener(()=>{
                                 gameObject.SetActive(false);
                                 objVerCode.SetActive(true);                       
                        });

                        btnProtocol.onClick.AddListener(OnClickProtocol);
                }

                /// <summary>
                /// LoginAPI.GetQRCode is synchronous, so the main thread waits here for the server.
                /// An empty reply or any result other than "0" shows an error and stops. The token
                /// is stored before ScanQRAsync starts, so the check after its await matches this
                /// code.
                /// </summary>
                void RefreshQR()
                {
                        string ret = LoginAPI.GetQRCode();
                        if (string.IsNullOrEmpty(ret))
                        {
                                ShowErrorMsg( "出错了,请检查网络环境");
                                return;
                        }

                        JObject jsonObject = JsonConvert.DeserializeObject<JObject>(ret);
                        string result = jsonObject["result"].ToString();
                        UnityEngine.Debug.Log(ret);
                        if ( result != "0")
                        {
                                ShowErrorMsg( jsonObject["error_msg"].ToString());
                                return;
                        } 

                        Sprite sprite = LoadUtils.LoadSpriteFromBase64(jsonObject["imageData"].ToString());
                        imgQR.GetComponent<Image>().sprite = sprite;

                        qrToken = jsonObject["qrLoginToken"].ToString();
                        // Not awaited. The async void method runs up to its first await and
                        // returns, so RefreshQR finishes while the scan request is still pending.
                        ScanQRAsync(jsonObject["qrLoginToken"].ToString(), jsonObject["qrLoginSignature"].ToString());
                        
                }

                async void ScanQRAsync(string qrLoginToken, string qrLoginSignature)
                {
                        string ret = await LoginAPI.ScanQRCode(qrLoginToken,qrLoginSignature);
                        UnityEngine.Debug.Log("Scan result:" + ret);
                        // Stale check placed before any error handling: if the panel was disabled
                        // or a newer code replaced this one, even an error reply is ignored.
                        if (qrLoginToken != qrToken) return;
                        if (string.IsNullOrEmpty(ret))
                        {
                                ShowErrorMsg( "出错了,请重试");
                                return;
                        }
                        JObject jsonObject = JsonConvert.DeserializeObject<JObject>(ret);
                        string result = jsonObject["result"].ToString();
                        if ( result != "0")
                        {
                                ShowErrorMsg( jsonObject["error_msg"].ToString());
                        } else 
                        {
                                ObjQRMask.SetActive(true);
                                // Passes on the signature from the scan reply, not the one from
                                // the QR start reply.
                                ScanAcceptQR(qrLoginToken, jsonObject["qrLoginSignature"].ToString());
                        }
                }

                /// <summary>
                /// The mask is hidden before the token check, so it clears even when the reply is
                /// stale. On result "0", the user is filled from the reply keys userId,
                /// ac_username, acPasstoken and ac_userimg, account is set to an empty string, and
                /// auto comes from the toggle. Instance2Json then saves the user before the panel
                /// switch, so a later start finds it.
                /// </summary>
                async void ScanAcceptQR(string qrLoginToken, string qrLoginSignature)
                {
                        string ret = await LoginAPI.AcceptQRCode(qrLoginToken,qrLoginSignature);
                        UnityEngine.Debug.Log("Accept result:" + (string.IsNullOrEmpty(ret) ? "empty" : "received"));
                        ObjQRMask.SetActive(false);
                        if (qrLoginToken != qrToken) return;
                        if (string.IsNullOrEmpty(ret))
                        {
                                ShowErrorMsg( "出错了,请重试");
                        } else 
                        {                                        
                                 JObject jsonObject = JsonConvert.DeserializeObject<JObject>(ret);
                                string result = jsonObject["result"].ToString();
                                if ( result != "0")
                                {
                                                ShowErrorMsg( jsonObject["error_msg"].ToString());
                                }else {
                                        // The user is null when no saved file existed or loading
                                        // failed.
                                        if( UserData.data.user == null)
                                        {
                                                UserData.data.user = new User();
                                        }
                                        UserData.data.user.account = "";
                                        UserData.data.user.id = jsonObject["userId"].ToString();
                                        UserData.data.user.name = jsonObject["ac_username"].ToString();
                                        UserData.data.user.token = jsonObject["acPasstoken"].ToString();
                                        UserData.data.user.avatar = jsonObject["ac_userimg"].ToString();       
                                        UserData.data.user.auto = tgAutoLogin.isOn;
                                        UserData.Instance2Json();
                                        gameObject.SetActive(false);
                                        objStartUp.SetActive(true);
                                }                 
                        }
                }

                /// <summary>
                /// The message is shown as the label of the retry button.
                /// </summary>
                void ShowErrorMsg(string msg){
                        btnQRErrorText.text = msg;
                        btnQRError.gameObject.SetActive(true);
                }

                void HideErrorMsg(){
                        btnQRError.gameObject.SetActive(false);
                }               

                void OnClickProtocol()
                {
                        LoginAPI.OpenProtocol();                       
                }
        }
}
