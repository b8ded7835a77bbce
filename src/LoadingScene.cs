/*
 * Startup screen that decides from the command line whether to go on. When the first argument
 * parses as true, it shows the image and starts loading build scene 1 asynchronously; otherwise it
 * shows only the text asking the user to log in. StartProcess launches an executable located
 * relative to Application.dataPath, passing the argument "true".
 */
using UnityEngine;
using System.Diagnostics;
using System;
using System.IO;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class LoadingScene : MonoBehaviour
{
    public Text text;
    public Image image;

    void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
        bool userLoigned = CheckCmdArgs();
        image.gameObject.SetActive(userLoigned);
        text.gameObject.SetActive(!userLoigned);
        if (userLoigned)
        {
            SceneManager.LoadSceneAsync(1);
            return;
        }
        text.text = "请登录后使用此软件!";
    }

    /// <summary>
    /// 检测命令行参数
    /// </summary>
    /// <returns>true: 命令行参数正确; false: 命令行参数错误</returns>
    private bool CheckCmdArgs()
    {
        string cmdLine = Environment.CommandLine;
        string[] args = Environment.GetCommandLineArgs();
        bool bLogined = false;
        // args[0] is the program path, so args[1] is the first real argument. For example "app.exe
        // True" passes, while "app.exe 1" fails because bool.TryParse accepts only true or false,
        // ignoring case.
        if (args.Length >= 2 && bool.TryParse(args[1], out bLogined) && bLogined)
            return true;
        Debug.LogError("Command line args error.");
        return false;
    }

    private void StartProcess()
    {
        // Backslashes become forward slashes before the executable's folder and name are appended.
        var dataPath = new DirectoryInfo(Application.dataPath + "..\\..\\..\\").FullName.Replace("\\", "/");
        var exePath = dataPath + "FentaRoVirtualMenu/FentaRoVirtualMenu.exe";

        try
        {
            Debug.Log(exePath);
            Process.Start(exePath, "true");
        }
        catch (Exception e)
        {
            // Launch failures are only logged, not rethrown.
            Debug.Log("启动遇到错误:" + e.Message);
        }
    }
}
