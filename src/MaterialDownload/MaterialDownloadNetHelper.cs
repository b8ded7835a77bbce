/*
 * Singleton client for material metadata. It builds a shared set of base form parameters once
 * (author id when signed in, app version, product, sub-business, channel, device id, language). It
 * posts them alone to fetch group briefs, or with an ids list to fetch material details. The form
 * body goes out through HttpWebRequest, and the reply is read with BeginGetResponse. Replies are
 * parsed with LitJson, and the caller's callback is queued on the main thread through Loom with
 * the parsed object, or with null on failure. SendHttpInfo carries the internal parser and the
 * caller's callback together as callback and callback2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using LitJson;
using UnityEngine;

namespace MaterialDownload
{
        public class MaterialDownloadNetHelper
        {
                /// <summary>
                /// Filled once, when a request first finds it empty, and reused afterwards.
                /// authorId is included only if a user id existed at that moment.
                /// </summary>
                private Dictionary<string, string> baseParameters = new Dictionary<string, string>();

                /// <summary>
                /// Rebuilt on each detail request with just the ids entry.
                /// </summary>
                private Dictionary<string, string> detailParameters = new Dictionary<string, string>();

                /// <summary>
                /// Created on the first Instance() call and shared after that.
                /// </summary>
                private static MaterialDownloadNetHelper m_NetHelper;

                public static MaterialDownloadNetHelper Instance()
                {
                        if (m_NetHelper == null)
                        {
                                m_NetHelper = new MaterialDownloadNetHelper();
                        }

                        return m_NetHelper;
                    }

                /// <summary>
                /// Returns true, so GetRequestUrl yields the test address.
                /// </summary>
                private bool IsTestMode()
                {
                        return true;  
                }

                private string GetRequestUrl()
                {
                        if (IsTestMode())
                        {
                                return MaterialDownloadConfig.request_test_url;
                        }
                        else
                        {
                                return MaterialDownloadConfig.request_online_url;
                        }
                }

                /// <summary>
                /// Gives an empty string when UserData.data or its user is not loaded.
                /// </summary>
                public String UserId {
                        get
                        {
                                string UserId = "";

                                if( Login.UserData.data != null && Login.UserData.data.user != null){
                                        UserId = Login.UserData.data.user.id;
                                }
                                return UserId;
                        }
                }
                
                /// <summary>
                /// Dictionary.Add throws on a duplicate key, so this must run only while
                /// baseParameters is empty; both callers check Count first.
                /// </summary>
                private void InitBaseParams()
                {
                    
                          if( !UserId.Equals("") )
                                    baseParameters.Add("authorId", UserId);
                         baseParameters.Add("appver",AppManager.AppVersion.CurrentAppVersion.AppVersionStr ); 
                         baseParameters.Add("kpn", MaterialDownloadConfig.app_product_name);
                         baseParameters.Add("subBiz", MaterialDownloadConfig.app_subBiz);/*约定VIRTUAL_LIVE*/
                         baseParameters.Add("c", MaterialDownloadConfig.app_channel);
                         baseParameters.Add("did", SystemInfo.deviceUniqueIdentifier);
                         baseParameters.Add("language", MaterialDownloadConfig.app_language);
                        }

                //下载各个分组的基础信息
                public void GetTotalInfo(Action<System.Object> totalInfoCallBack)
                {
                        // Guard needed because InitBaseParams uses Add and would throw on a second
                        // run.
                        if (baseParameters.Count == 0)
                        {
                                InitBaseParams();
                        }

                        SendHttpInfo(GetRequestUrl() + "/rest/zt/material/briefs", baseParameters, null,
                                     GetTotalInfoResponse,
                                     totalInfoCallBack);
                }

                //下载指定素材的CDN连接
                public void GetDetailInfoResponse(Action<System.Object> detailInfoCallBack,
                                                  params int[] ids)
                {
                        // Builds a bracketed, comma-separated list, and the Remove call drops the
                        // trailing comma. For example, ids 3 and 7 give "[3,7]". With no ids, the
                        // Remove deletes the opening bracket and the value becomes "]".
                        StringBuilder idsBuilder = new StringBuilder();
                        idsBuilder.Append("[");
                        foreach (var id in ids)
                        {
                                idsBuilder.Append(id.ToString());
                                idsBuilder.Append(",");
                        }

                        idsBuilder.Remove(idsBuilder.Length - 1, 1);
                        idsBuilder.Append("]");
                        // Cleared on each call. SendHttpInfo writes the body to the request stream
                        // before it returns, so a later call may refill the dictionary.
                        detailParameters.Clear();
                        detailParameters.Add("ids", idsBuilder.ToString());

                        if (baseParameters.Count == 0)
                        {
                                InitBaseParams();
                        }

                        // Passes the private GetDetailInfoResponse(Action, string) overload,
                        // chosen by the delegate type, as the parser.
                        SendHttpInfo(GetRequestUrl() + "/rest/zt/material/multi", baseParameters, detailParameters,
                                     GetDetailInfoResponse,
                                     detailInfoCallBack);
                }

                /// <summary>
                /// Unlike the brief reply, the result code is not checked; any reply that parses is
                /// passed on. An empty or unparsable reply gives null. This can run on the response
                /// thread, hence Loom.
                /// </summary>
                private void GetDetailInfoResponse(Action<System.Object> detailInfoCallBack, string response)
                {
                        try
                        {
                                if (!string.IsNullOrEmpty(response))
                                {
                                        var responseInfo = JsonMapper.ToObject<MaterialDownloadDetailInfo>(response);
                                        Loom.QueueOnMainThread(detailInfoCallBack, responseInfo);
                                        return;
                                }
                        }
                        catch (Exception e)
                        {
                                Debug.LogError(e.ToString());
                        }
                        Loom.QueueOnMainThread(detailInfoCallBack, null);
                }

                /// <summary>
                /// The reply must parse and have result 1, and Init must succeed, before it is
                /// handed over. An exception in Init, such as one from a duplicate id, lands in the
                /// catch and the caller receives null.
                /// </summary>
                private void GetTotalInfoResponse(Action<System.Object> totalInfoCallBack, string response)
                {
                        try
                        {
                                if (!string.IsNullOrEmpty(response))
                                {
                                        var responseInfo = JsonMapper.ToObject<MaterialDownloadBriefInfo>(response);
                                        if (responseInfo.IsSuccess())
                                        {
                                                responseInfo.Init();
                                                Loom.QueueOnMainThread(totalInfoCallBack, responseInfo);
                                                return;
                                        }
                                }
                        }
                        catch (Exception e)
                        {
                                Debug.LogError(e.ToString());
                        }
                        Loom.QueueOnMainThread(totalInfoCallBack, null);
                }

                //发送数据
                public void SendHttpInfo(string url, Dictionary<string, string> parameters,
                                         Dictionary<string, string> extParameters,
                                         Action<Action<System.Object>, string> callback,
                                         Action<System.Object> callback2)
                {
                        // Writes parameters, then extParameters, as unescaped key=value pairs
                        // joined by "&". For example, {a:1, b:2} plus {ids:[3,7]} gives
                        // "a=1&b=2&ids=[3,7]". The response text is passed to callback along with
                        // callback2; failures pass an empty string instead.
                        try
                        {
                                var webRequest = WebRequest.Create(url) as HttpWebRequest;
                                if (webRequest != null)
                                {
                                        webRequest.Method = MaterialDownloadConfig.request_method;
                                        webRequest.ContentType = MaterialDownloadConfig.request_contentType;
                                        Stream requestStream = webRequest.GetRequestStream();

                                        // extParameters are written only inside this branch, so
                                        // they go out only when parameters is non-empty.
                                        if (parameters != null && parameters.Count != 0)
                                        {
                                                StringBuilder sb = new StringBuilder();
                                                // Set to 1 after the first pair, and used only to
                                                // put "&" before every later pair.
                                                int i = 0;
                                                foreach (var key in parameters.Keys)
                                                {
                                                        if (i > 0)
                                                        {
                                                                sb.AppendFormat("&{0}={1}", key, parameters[key]);
                                                        }
                                                        else
                                                        {
                                                                sb.AppendFormat("{0}={1}", key, parameters[key]);
                                                                i++;
                                                        }
                                                }

                                                if (extParameters != null && extParameters.Count != 0)
                                                {
                                                        foreach (var key in extParameters.Keys)
                                                        {
                                                                if (i > 0)
                                                                {
                                                                        sb.AppendFormat("&{0}={1}", key,
                                                                                        extParameters[key]);
                                                                }
                                                                else
                                                                {
                                                                        sb.AppendFormat("{0}={1}", key, extParameters[key]);
                                                                        i++;
                                                                }
                                                        }
                                                }

                                                // Encoding.ASCII turns any non-ASCII character into
                                                // '?'.
                                                var parameterBytes = Encoding.ASCII.GetBytes(sb.ToString());
                                                requestStream.Write(parameterBytes, 0, parameterBytes.Length);
                                                Debug.Log("MaterialDownloadManager SendMessage request url:" + url
                                                          + ",params:" + sb.ToString());
                                        }
                                        // Closing the stream completes the body before the
                                        // response is requested.
                                        requestStream.Close();

                                        // The handler runs on a thread-pool thread. webRequest is
                                        // passed as the state and read back from AsyncState.
                                        webRequest.BeginGetResponse(responseResult =>
                                        {
                                                try
                                                {
                                                        var responseRequest =
                                                                responseResult.AsyncState as HttpWebRequest;
                                                        using var httpWebResponse =
                                                                responseRequest.EndGetResponse(responseResult) as
                                                                        HttpWebResponse;
                                                        string responseContent = new StreamReader(
                                                                                                   httpWebResponse
                                                                                                           .GetResponseStream(),
                                                                                                   Encoding.UTF8)
                                                                                .ReadToEnd();
                                                        Debug.Log("SendMessage response:" + responseContent);
                                                        callback(callback2, responseContent);
                                                }
                                                catch (Exception e)
                                                {
                                                        Debug.LogError(e.ToString());
                                                        // EndGetResponse throws a WebException for network
                                                        // errors and non-success HTTP statuses, so these
                                                        // arrive here and are reported as "".
                                                        callback(callback2, "");
                                                }
                                        }, webRequest);
                                }
                        }
                        catch (Exception e)
                        {
                                Debug.LogError(e.ToString());
                                // Failures before the request is sent, such as a bad URL or a
                                // failed connection while opening the stream, report ""
                                // synchronously on the calling thread.
                                callback(callback2, "");
                        }
                }
        }
}
