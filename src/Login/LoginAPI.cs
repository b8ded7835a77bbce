/*
 * Static wrappers for the login server calls: requesting an SMS code, logging in with a mobile
 * code, starting a QR login, waiting for the scan and for acceptance, plus opening the agreement
 * page. The synchronous calls post form bodies through HttpHelper and return the raw response
 * text, or null when no response object comes back. The scan and accept calls go through
 * HttpHelper's async helper and return its task. Callers parse the JSON themselves. SMS and
 * mobile-code requests use Url as their base; QR requests use the scan address.
 */
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Login
{
        public class LoginAPI
        {

                private const string IdUrl = "https://id.login.example";
                private const string StagingUrl = "https://id-staging.login.example";
                private const string ScanUrl = "https://scan.login.example";
                private const bool released = false;
                /// <summary>
                /// Base address for the SMS and mobile-code requests; the getter returns the
                /// staging address.
                /// </summary>
                public static string Url
                {
                        get
                        {
                                return StagingUrl;
                        }
                }

                /// <summary>
                /// Sends mobile and type "6" as body fields, with the portal address as the third
                /// argument and null as the fourth. Returns the response body string, or null when
                /// HttpHelper returned no response.
                /// </summary>
                public static string GetVerCode(string account)
                {
                        string url = Url + "/rest/app/login/sms/send";
                        IDictionary<string, string> body = new Dictionary<string, string>();
                        body.Add("mobile", account);
                        body.Add("type", "6");
                        HttpWebResponse res = HttpHelper.CreatePostHttpResponse(url, body, "https://www.portal.example/" , null);
                        if (res == null)
                        {
                               return null;
                        } 
                        string ret = HttpHelper.GetResponseString(res);
                        return ret;
                }

                /// <summary>
                /// Code and mobile go in the body, and deviceType goes in a separate dictionary
                /// passed as the fourth argument, where GetVerCode passes null.
                /// </summary>
                public static string LoginWithVerCode(string account, string verCode)
                {
                        string url = Url + "/rest/app/login/mobileCode";
                        IDictionary<string, string> body = new Dictionary<string, string>();
                        body.Add("code", verCode);
                        body.Add("mobile", account);
                        IDictionary<string, string> param = new Dictionary<string, string>{
                                {"deviceType","1"}
                        };
                        HttpWebResponse res = HttpHelper.CreatePostHttpResponse(url, body,  "https://www.portal.example/",param);
                        if (res == null)
                        {
                               return null;
                        } 
                        string ret = HttpHelper.GetResponseString(res);
                        return ret;
                }

                /// <summary>
                /// Posts an empty body. LoginQRCode reads result, error_msg, imageData,
                /// qrLoginToken and qrLoginSignature from the reply.
                /// </summary>
                public static string GetQRCode()
                {
                        string url = ScanUrl + "/rest/pc-direct/qr/start";
                        IDictionary<string, string> body = new Dictionary<string, string>();
                       
                        HttpWebResponse res = HttpHelper.CreatePostHttpResponse(url, body, "https://www.portal.example/" , null);
                        if (res == null)
                        {
                               return null;
                        } 
                        string ret = HttpHelper.GetResponseString(res);
                        return ret;
                }

                /// <summary>
                /// LoginQRCode awaits this task, so its scan handling resumes only once the call
                /// completes and hands back the reply text.
                /// </summary>
                public static async Task<string> ScanQRCode(string qrLoginToken, string qrLoginSignature)
                {
                        string url = ScanUrl + "/rest/pc-direct/qr/scanResult";
                        IDictionary<string, string> param = new Dictionary<string, string>();
                        param.Add("qrLoginToken", qrLoginToken);
                        param.Add("qrLoginSignature", qrLoginSignature);
                        return await HttpHelper.GetAsyncResponse(url,  param, "https://www.portal.example/",null) ;
                }

                 /// <summary>
                 /// Takes the same parameter names as ScanQRCode but targets the accept endpoint.
                 /// LoginQRCode passes in the signature from the scan reply, not the one from
                 /// GetQRCode.
                 /// </summary>
                 public static async Task<string> AcceptQRCode(string qrLoginToken, string qrLoginSignature)
                {
                        string url = ScanUrl + "/rest/pc-direct/qr/acceptResult";
                        IDictionary<string, string> param = new Dictionary<string, string>();
                        param.Add("qrLoginToken", qrLoginToken);
                        param.Add("qrLoginSignature", qrLoginSignature);
                        
                        return await HttpHelper.GetAsyncResponse(url,  param, "https://www.portal.example/",null);
                }

                /// <summary>
                /// Opens the agreement page through Unity's Application.OpenURL.
                /// </summary>
                public static void OpenProtocol()
                {
                        UnityEngine.Application.OpenURL("https://www.portal.example/info/#page=agreement");
                }
               
        }
}
