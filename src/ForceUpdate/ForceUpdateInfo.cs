/*
 * Data classes for an update-check reply. The field names match the JSON keys in the sample
 * comment. A reply holds a result code, an upgrade flag and optional release and beta entries,
 * each an UpdateInfo. The query methods treat force or silent update as requested when either
 * entry sets the flag, while UpdateInfo() gives the beta entry priority whenever it is present. An
 * absent entry stays null, so every query checks for null before reading it.
 */
using System;
using LitJson;
using UnityEngine;

namespace ForceUpdate
{
       public class UpdateInfo
       {
              
               #region Json 数据结构体
               //  {
               // "releaseInfo":{
               //   "versionCode":1000004,
               //   "version":"v1.0.4",
               //    "title":"升级了！",
               //   "message":"亲，升级了，再点击安装就行啦",
               //   "downloadUrl":"asd",
               //   "useMarket":false,
               //   "forceUpdate":true
               // },
               // "betaInfo":{
               //   "versionCode":1000003,
               //   "version":"v1.0.3",
               //   "title":"升级了！",
               //   "message":"亲，升级了，再点击安装就行啦",
               //   "downloadUrl":"asd",
               //   "useMarket":false,
               //   "forceUpdate":false
               // },
               // "canUpgrade":true,
               // "result": 0,
               // "logId": "asdasdqwedzxcEFGfdgAD1q23e65dasfDFAS"
               // }
               //---------------------------------------------------------
              
               public string version;
               public int versionCode;
               public string downloadUrl;
               public string title;
               public String message;
               public bool useMarket;
               public bool forceUpdate;
               /// <summary>
               /// This key does not appear in the sample reply; when a reply omits it, the field
               /// keeps its default of false.
               /// </summary>
               public bool silentUpdate;

               #endregion Json 数据结构体
       }

       public class ForceUpdateInfo
       {

               #region Json 数据结构体
               //  {
               // "releaseInfo":{
               //   "versionCode":1000004,
               //   "version":"v1.0.4",
               //    "title":"升级了！",
               //   "message":"亲，升级了，再点击安装就行啦",
               //   "downloadUrl":"asd",
               //   "useMarket":false,
               //   "forceUpdate":true
               // },
               // "betaInfo":{
               //   "versionCode":1000003,
               //   "version":"v1.0.3",
               //   "title":"升级了！",
               //   "message":"亲，升级了，再点击安装就行啦",
               //   "downloadUrl":"asd",
               //   "useMarket":false,
               //   "forceUpdate":false
               // },
               // "canUpgrade":true,
               // "result": 0,
               // "logId": "asdasdqwedzxcEFGfdgAD1q23e65dasfDFAS"
               // }
               //---------------------------------------------------------
               
               public int result;

               /// <summary>
               /// Either entry may be missing from the reply and then stays null.
               /// </summary>
               public UpdateInfo releaseInfo;
               public UpdateInfo betaInfo;
               public bool canUpgrade;

               #endregion Json 数据结构体
               
               
               /// <summary>
               /// True when either entry asks for a forced update. For example, a beta entry with
               /// forceUpdate false and a release entry with true gives true, so the beta entry
               /// does not mask the release flag here.
               /// </summary>
               public bool IsForceUpdate()
               {
                       return (betaInfo != null && betaInfo.forceUpdate) ||
                              (releaseInfo != null && releaseInfo.forceUpdate);
               }

               /// <summary>
               /// Returns the server's canUpgrade flag as sent; it is not derived from any version
               /// codes.
               /// </summary>
               public bool IsCanUpdate()
               {
                       return canUpgrade;
               }
               /// <summary>
               /// Applies the same either-entry rule as IsForceUpdate, but to silentUpdate.
               /// </summary>
               public bool IsSilentUpdate()
               {
                       return (betaInfo != null && betaInfo.silentUpdate) ||
                              (releaseInfo != null && releaseInfo.silentUpdate);
               }

               /// <summary>
               /// Prefers the beta entry whenever it is non-null, without comparing version codes.
               /// With the sample data, beta 1000003 is returned over release 1000004. Returns null
               /// when both entries are absent.
               /// </summary>
               public UpdateInfo UpdateInfo()
               {
                       if (betaInfo != null)
                       {
                               return betaInfo;
                       }

                       return releaseInfo;
               }
       }
 }
