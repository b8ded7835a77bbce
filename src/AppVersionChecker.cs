/*
 * Runs as a coroutine. It starts the version check on a worker task and yields a frame at a time
 * until the task ends. It then logs the outcome and, when an update exists, opens a two-button
 * message box on the main thread.
 */
using System.Collections;
using System.Threading.Tasks;
using ForceUpdate;
using UnityEngine;

/// <summary>The start-up app-version check: when an update is out, the message box offers it; a forced one quits.</summary>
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
            // A faulted task counts as a failed check. Task.Exception wraps the thrown error in an
            // AggregateException, hence InnerException.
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
            {
                Debug.LogWarning(text);
                // In a forced update both buttons quit; the first also opens the download link
                // before quitting.
                messageBox_manager.getDoubleButton(u.title, u.message, "立即更新", "退出", () =>
                {
                    Application.OpenURL(u.downloadUrl);
                    AppManager.QuitGame();
                }, AppManager.QuitGame);
            }
            else
            {
                Debug.Log(text);
                // For an optional update both buttons just close the box, the first after opening
                // the download link.
                messageBox_manager.getDoubleButton(u.title, u.message, "立即更新", "忽略", () =>
                {
                    Application.OpenURL(u.downloadUrl);
                    messageBox_manager.Close();
                }, messageBox_manager.Close);
            }
        }
    }
}
