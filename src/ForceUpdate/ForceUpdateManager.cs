using System.Collections.Generic;
using System.Net;
using LitJson;
using UnityEngine;

namespace ForceUpdate
{
    /// <summary>Asks the update service whether a newer app version is out (ForceUpdateConfig's test server).</summary>
    public class ForceUpdateManager
    {
        public ForceUpdateInfo Info { get; private set; }

        // Blocking; null when the service cannot be reached or refuses.
        public ForceUpdateInfo Check(string appVersion)
        {
            var form = new Dictionary<string, string>
            {
                ["appver"] = appVersion,
                ["kpn"] = ForceUpdateConfig.app_product_name,
                ["c"] = ForceUpdateConfig.app_channel,
                ["language"] = ForceUpdateConfig.app_language,
                ["did"] = SystemInfo.deviceUniqueIdentifier,
            };
            HttpWebResponse res = HttpHelper.CreatePostHttpResponse(ForceUpdateConfig.request_test_url + "/rest/app/upgrade/check", form, null, null);
            if (res == null)
                return null;
            var info = JsonMapper.ToObject<ForceUpdateInfo>(HttpHelper.GetResponseString(res));
            return Info = info.result == 0 ? info : null;
        }
    }
}
