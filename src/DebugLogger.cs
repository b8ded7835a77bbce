/*
 * Static logging wrapper that routes messages to Unity's Debug.Log, LogWarning or LogError
 * according to severity. The warning and debug overloads are marked Conditional, so calls to them
 * are compiled out unless LOG_WARNING or LOG_DEBUG is defined. Even when compiled in, they are
 * filtered against MinimumLogType, which is fixed at Error.
 */
using JYCommon.Utils;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public static class DebugLogger
{
    public enum LogType
    {
        Log,
        Warning,
        Error
    }

    /// <summary>
    /// Comparisons rely on the enum order Log &lt; Warning &lt; Error; with Error here, warning and
    /// debug calls return early.
    /// </summary>
    public static LogType MinimumLogType => LogType.Error;

    public static void ErrorLog(string fmt, params object[] args)
    {
        // Formats only when arguments are given, so a lone fmt containing braces is logged
        // verbatim.
        if (null != args && 0 != args.Length)
            WriteLog(Text.Format(fmt, args), LogType.Error);
        else
            WriteLog(fmt, LogType.Error);
    }

    [Conditional("LOG_WARNING")]
    public static void WarningLog(string fmt, params object[] args)
    {
        if (MinimumLogType > LogType.Warning)
            return;

        if (null != args && 0 != args.Length)
            WriteLog(Text.Format(fmt, args), LogType.Warning);
        else
            WriteLog(fmt, LogType.Warning);
    }

    [Conditional("LOG_DEBUG")]
    public static void DebugLog(string fmt, params object[] args)
    {
        if (MinimumLogType > LogType.Log)
            return;

        if (null != args && 0 != args.Length)
            WriteLog(Text.Format(fmt, args), LogType.Log);
        else
            WriteLog(fmt, LogType.Log);
    }

    public static void ErrorLog(object msg)
    {
        // Error is the highest level, so this check never returns for any MinimumLogType value.
        if (MinimumLogType > LogType.Error)
            return;

        WriteLog(msg, LogType.Error);
    }

    [Conditional("LOG_WARNING")]
    public static void WarningLog(object msg)
    {
        if (MinimumLogType > LogType.Warning)
            return;

        WriteLog(msg, LogType.Warning);
    }

    [Conditional("LOG_DEBUG")]
    public static void DebugLog(object msg)
    {
        if (MinimumLogType > LogType.Log)
            return;

        WriteLog(msg, LogType.Log);
    }

    private static void WriteLog(object msg, LogType type)
    {
        switch (type)
        {
            case LogType.Log:
                Debug.Log(msg);
                break;
            case LogType.Warning:
                Debug.LogWarning(msg);
                break;
            case LogType.Error:
            // Any value outside the three known levels is logged as an error.
            default:
                Debug.LogError(msg);
                break;
        }
    }
}
