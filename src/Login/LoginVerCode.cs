/*
 * Mobile number and SMS code login panel. On start, it pre-fills the account and the auto-login
 * toggle from saved data, and it wires buttons to switch to the QR panel, request a code, log in
 * and open the agreement. Requesting a code checks the account, calls the server synchronously,
 * shows any error and locks the button for a 60-second countdown. Login validates the account and
 * a 6-character code, posts them, and on result "0" fills UserData.data.user from the reply, saves
 * it and switches to the start-up panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections;


namespace Login
{
        public class LoginVerCode : MonoBehaviour
        {
                public Button btnSwitch;
                public InputField inputAccount;
                /// <summary>
                /// The SMS code field that OnClickLogin checks for exactly six characters.
                /// </summary>
                public InputField inputVer1;
                public Button btnGetVerCode;
                public InputField inputVer2;
                public Image ImgVer;
                public Button btnChange;
                public Text textError;
                public Toggle tgAutoLogin;
                public Button btnLogin;
                public Button btnProtocol;
                public GameObject objQRCode;
                public GameObject objStartUp;                


                void Start()
                {
                        // Relies on LoginPanel.Awake having already loaded UserData.data.
                        if( UserData.data.user != null )
                        {
                                inputAccount.text = UserData.data.user.account;
                                tgAutoLogin.isOn = UserData.data.user.auto;
			}

                        btnSwitch.onClick.AddListener(()=>{
                               gameObject.SetActive(false);
                               objQRCode.SetActive(true);                       
                        });

                        btnGetVerCode.onClick.AddListener(OnClickGetVerCode);
                        btnLogin.onClick.AddListener( OnClickLogin);                    
                        btnProtocol.onClick.AddListener(OnClickProtocol);
                } 

                void OnClickGetVerCode()
                {
                        // Disabled before anything else, so repeat clicks during the request and
                        // the countdown are ignored. It is re-enabled only when the number check
                        // fails or the countdown ends.
                        btnGetVerCode.interactable = false;
                        if( CheckCorrectAccount() )
                        {
                                string ret = LoginAPI.GetVerCode(inputAccount.text);
                                if (string.IsNullOrEmpty(ret))
                                {
                                        textError.text = "出错了,请检查网络环境";
                                }
                                else
                                {
                                        JObject jsonObject = JsonConvert.DeserializeObject<JObject>(ret);
                                        string result = jsonObject["result"].ToString();
                                        
                                        UnityEngine.Debug.Log(ret);
                                        if ( result != "0")
                                        {
                                               textError.text  = jsonObject["error_msg"].ToString();
                                        }
                                }
                                
                                // The countdown starts whenever the number passed the check,
                                // whether the server accepted it, failed or returned an error.
                                StartCoroutine(CountDown());
                        }else 
                        {
                                textError.text = "请输入正确的手机号";
                                btnGetVerCode.interactable = true;
                        }
                }

                /// <summary>
                /// Checks only that the text is non-empty and 11 characters long; any 11 characters
                /// pass, digits or not.
                /// </summary>
                bool CheckCorrectAccount()
                {
                        if(!string.IsNullOrEmpty(inputAccount.text) && inputAccount.text.Length == 11)
                        {
                                return true;
                        }
                        return false;                                
                }

                /// <summary>
                /// A single cached WaitForSeconds reused by every countdown step.
                /// </summary>
                WaitForSeconds forSeconds = new WaitForSeconds(1f);
                /// <summary>
                /// The label shows 60 down to 1, changing once per second. The original label and
                /// interactivity are then restored.
                /// </summary>
                IEnumerator CountDown()
                {
                        for (int i = 60; i > 0; i--)
                        {                
                                btnGetVerCode.GetComponentInChildren<Text>().text = $"已发送 ({i}s)";
                                yield return forSeconds;
                        }
                        btnGetVerCode.GetComponentInChildren<Text>().text = "获取验证码";
                        btnGetVerCode.interactable = true;
                }

                void OnClickLogin()
                {
                        if(!CheckCorrectAccount()){
                                textError.text = "请正确输入手机号";
                                return;
                        }
                        // The code must be exactly 6 characters long.
                        if(string.IsNullOrEmpty(inputVer1.text) || inputVer1.text.Length != 6 )
                        {
                               textError.text = "请正确输入验证码";
                                return;
                        }

                        // A synchronous request; the main thread waits for the server.
                        string ret = LoginAPI.LoginWithVerCode(inputAccount.text, inputVer1.text);
                        if(string.IsNullOrEmpty(ret))
                        {
                                textError.text = "出错了,请检查网络环境";
                                return;
                        }

                        JObject jsonObject = JsonConvert.DeserializeObject<JObject>(ret);
                        string result = jsonObject["result"].ToString();

                        UnityEngine.Debug.Log("Login result:" + result);
                        if ( result != "0")
                        {
                                textError.text  = jsonObject["error_msg"].ToString();
                                return;
                        } 

                        if( UserData.data.user == null)
                        {
                                UserData.data.user = new User();
                        }
                                        
                        // The reply keys differ from the QR accept reply (userid, username and
                        // avatar here). The mobile number is stored as the account, so Start
                        // pre-fills it next time.
                        UserData.data.user.account = jsonObject["mobile"].ToString();
                        UserData.data.user.id = jsonObject["userid"].ToString();
                        UserData.data.user.name = jsonObject["username"].ToString();
                        UserData.data.user.token = jsonObject["acPasstoken"].ToString();
                        UserData.data.user.avatar = jsonObject["avatar"].ToString();         
                        UserData.data.user.auto = tgAutoLogin.isOn;
                        UserData.Instance2Json();

                        gameObject.SetActive(false);
                        objStartUp.SetActive(true);
                }

                void OnClickProtocol()
                {
                        LoginAPI.OpenProtocol();
                }
        }
}
