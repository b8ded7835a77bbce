using UnityEngine;

/// <summary>
/// The program's data folders: AssetsPath (shipped data, ends with "/"), DataPath (user data, no trailing "/"),
/// DownloadPath (material downloads, joined with DownloadConst's folders). The same in the launcher, View and Menu.
/// </summary>
public static class FilePath
{
    public static string AssetsPath { get { return Application.streamingAssetsPath + "/"; } }
    public static string DataPath { get { return Application.persistentDataPath; } }
    public static string DownloadPath { get { return Application.persistentDataPath + "/Material"; } }
}
