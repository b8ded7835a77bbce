/*
 * Sends HTTP requests through HttpWebRequest: form POSTs, GETs with extra headers, and the PSD
 * upload and progress queries of the conversion service. Create builds every request, appending
 * the encoded query and setting referer and timeout; Post writes a UTF-8 body; GetResponseString
 * reads the body and disposes the response. The public methods catch failures: most log and return
 * null, getProgress returns a code-1 reply, and SendPsdToServer passes the error text to
 * OnDownLoadCompleted on the main thread. IsPsdEnvStaging picks the PSD host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

public static class HttpHelper
{
    private const string PsdStagingUrl = "https://psd-staging.convert.example";
    private const string PsdUrl = "https://psd.convert.example";
    /// <summary>
    /// Also written into each upload's paramStr env field, so the host and the declared environment
    /// stay in step.
    /// </summary>
    public static bool IsPsdEnvStaging = true;
    /// <summary>
    /// Called on the main thread with the parsed reply and a null error, or a null reply and the
    /// exception message.
    /// </summary>
    public static Action<SendPSD, string> OnDownLoadCompleted;

    private static string PsdHost
    {
        get { return IsPsdEnvStaging ? PsdStagingUrl : PsdUrl; }
    }

    public static void SetValidation()
    {
        ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
    }

    private static string Encode(IDictionary<string, string> values)
    {
        if (values == null)
        {
            return "";
        }
        // A null value becomes empty: {"a":"x y","b":null} encodes to "a=x%20y&b=".
        return string.Join("&", values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
    }

    private static HttpWebRequest Create(string url, IDictionary<string, string> query, string referer, int timeout)
    {
        string q = Encode(query);
        if (q.Length > 0)
        {
            // A URL that already has a query gets "&": "/p?x=1" plus "a=2" gives "/p?x=1&a=2".
            url += (url.Contains("?") ? "&" : "?") + q;
        }
        if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
        {
            SetValidation();
        }
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        request.Referer = referer;
        // Milliseconds: 20000 for forms and progress, 120000 for GETs and uploads.
        request.Timeout = timeout;
        return request;
    }

    private static HttpWebResponse Post(HttpWebRequest request, string contentType, string body)
    {
        byte[] data = Encoding.UTF8.GetBytes(body);
        request.Method = "POST";
        request.ContentType = contentType;
        // The byte count, not the character count, since non-ASCII text takes several UTF-8 bytes.
        request.ContentLength = data.Length;
        using (Stream s = request.GetRequestStream())
        {
            s.Write(data, 0, data.Length);
        }
        // Throws WebException on error statuses and timeouts; each public caller catches it.
        return (HttpWebResponse)request.GetResponse();
    }

    public static HttpWebResponse CreatePostHttpResponse(string url, IDictionary<string, string> parameters, string referer, IDictionary<string, string> query)
    {
        try
        {
            return Post(Create(url, query, referer, 20000), "application/x-www-form-urlencoded", Encode(parameters));
        }
        catch (Exception e)
        {
            Debug.LogError("POST " + url + " failed: " + e.Message);
            return null;
        }
    }

    public static string GetResponseString(HttpWebResponse response)
    {
        // Disposing the response means each response can be read only once.
        using (response)
        using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
        {
            return reader.ReadToEnd();
        }
    }

    public static async Task<string> GetAsyncResponse(string url, IDictionary<string, string> query, string referer, IDictionary<string, string> headers)
    {
        try
        {
            HttpWebRequest request = Create(url, query, referer, 120000);
            if (headers != null)
            {
                foreach (var h in headers)
                {
                    request.Headers[h.Key] = h.Value;
                }
            }
            return GetResponseString((HttpWebResponse)await request.GetResponseAsync());
        }
        catch (Exception e)
        {
            Debug.LogError("GET " + url + " failed: " + e.Message);
            return null;
        }
    }

    private static SendPSD Upload(string psdPath)
    {
        // Empty when no user is logged in.
        string uid = Login.UserData.data != null && Login.UserData.data.user != null ? Login.UserData.data.user.id : "";
        // The whole file goes base64 into the JSON, about four thirds of its size: a 3 MB PSD
        // sends roughly 4 MB.
        SendPSD_param param = new SendPSD_param
        {
            psdStr = Convert.ToBase64String(File.ReadAllBytes(psdPath)),
            uid = uid,
            paramStr = JsonUtility.ToJson(new ParamStr { version = "1", env = IsPsdEnvStaging ? "staging" : "release" })
        };
        HttpWebResponse res = Post(Create(PsdHost + "/rest/psd/upload", null, null, 120000), "application/json", JsonUtility.ToJson(param));
        return SendPSD.fromJson(GetResponseString(res));
    }

    /// <summary>
    /// Returns at once; the upload runs on the thread pool and the result arrives through
    /// OnDownLoadCompleted.
    /// </summary>
    public static void SendPsdToServer(string psdPath)
    {
        Task.Run(() =>
        {
            SendPSD reply = null;
            string error = null;
            try
            {
                reply = Upload(psdPath);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            Engine.RunOnMainThread(() => OnDownLoadCompleted?.Invoke(reply, error));
        });
    }

    public static SendPSD sendPsd(string psdPath)
    {
        try
        {
            return Upload(psdPath);
        }
        catch (Exception e)
        {
            Debug.LogError("sendPsd failed: " + e.Message);
            return null;
        }
    }

    public static GetProgress getProgress(string caseId)
    {
        try
        {
            // A GET with caseId in the query string and a 20 s timeout.
            HttpWebRequest request = Create(PsdHost + "/rest/psd/progress", new Dictionary<string, string> { { "caseId", caseId } }, null, 20000);
            return GetProgress.fromJson(GetResponseString((HttpWebResponse)request.GetResponse()));
        }
        catch (Exception e)
        {
            // code 1 is what the callers report as a network failure.
            return new GetProgress { code = 1, msg = e.Message, data = new GetProgress_body { errorMsg = e.Message } };
        }
    }
}
