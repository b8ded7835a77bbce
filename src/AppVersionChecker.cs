using System.Collections;
using System.Threading.Tasks;
using ForceUpdate;
using UnityEngine;

/// <summary>The start-up app-version check: logs whether an update (or a forced one) is out.</summary>
public static class AppVersionChecker
{
    public static IEnumerator CheckAppVersion(object arg)
    {
        string version = AppManager.AppVersion.CurrentAppVersion.AppVersionStr;
        Task<ForceUpdateInfo> check = Task.Run(() => AppManager.ForceUpdateManager.Check(version));
        while (!check.IsCompleted)
            yield return null;
        ForceUpdateInfo info = check.IsFaulted ? null : check.Result;
        if (info == null)
        {
            Debug.LogWarning("App version check failed" + (check.IsFaulted ? ": " + check.Exception.InnerException.Message : ""));
        }
        else if (!info.IsCanUpdate() || info.UpdateInfo() == null)
        {
            Debug.Log("App version " + version + " is up to date");
        }
        else
        {
            UpdateInfo u = info.UpdateInfo();
            string text = (info.IsForceUpdate() ? "Forced update " : "Update ") + u.version + " (" + u.versionCode + ") over " + version + ": " + u.title + " - " + u.message + " " + u.downloadUrl;
            if (info.IsForceUpdate())
                Debug.LogWarning(text);
            else
                Debug.Log(text);
        }
    }
}
