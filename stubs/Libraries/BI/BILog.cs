// Stand-in for the in-house BI analytics client: each event is written as one log line.
using UnityEngine;

namespace BI
{
    public class BILog
    {
        static readonly BILog instance = new BILog();
        public static BILog Instance() => instance;

        static void Log(string eventName, params object[] args) => Debug.Log("BI " + eventName + "(" + string.Join(", ", args) + ")");

        public void LogEvent_SHOW_SCENE_UPLOAD_BUTTON() => Log("SHOW_SCENE_UPLOAD_BUTTON");
        public void LogEvent_SHOW_PSD_UPLOAD_BUTTON() => Log("SHOW_PSD_UPLOAD_BUTTON");
        public void LogEvent_CLICK_PSD_UPLOAD_BUTTON() => Log("CLICK_PSD_UPLOAD_BUTTON");
        public void LogEvent_PSD_UPLOAD(bool success) => Log("PSD_UPLOAD", success);
        public void LogEvent_WIDGET_MODE_SWITH(bool on) => Log("WIDGET_MODE_SWITH", on);
        public void LogEvent_ROLE_TAB_SWITH(int fromTab, int toTab) => Log("ROLE_TAB_SWITH", fromTab, toTab);
        public void LogEvent_ACTION_USE_SHORTCUT(string mapId, string name) => Log("ACTION_USE_SHORTCUT", mapId, name);
    }
}
