// Stand-in for the in-house JYCommon app-version component: the version of the running app.
using UnityEngine;

namespace JYCommon
{
    public class AppVersionInfo
    {
        public string AppVersionStr;
    }

    public class AppVersionManager : MonoBehaviour
    {
        public string appVersion = "1.0.0";
        public AppVersionInfo CurrentAppVersion => new AppVersionInfo { AppVersionStr = appVersion };
    }
}
