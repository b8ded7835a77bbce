/*
 * Same command-line login gate as LoadingScene. It also calls GameUtils.SetWantToQuit(true) in
 * Awake, and it starts the scene load from a coroutine. The coroutine calls LoadSceneAsync and
 * ends at once without waiting on the returned operation.
 */
using UnityEngine;
using System.Collections;
using AppMain;
using System.Diagnostics;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingSceneUI : MonoBehaviour
{
    public Text text;
    public Image image;

    void Awake()
    {
        GameUtils.SetWantToQuit(true);
    }

    // Use this for initialization
    void Start()
    {
        // The image shows only on success, and the text only on failure.
        bool userLoigned = CheckCmdArgs();
        image.gameObject.SetActive(userLoigned);
        text.gameObject.SetActive(!userLoigned);
        if (userLoigned)
        {
            StartCoroutine(LoadScene());
            return;
        }
        text.text = "请登录后使用此软件!";
    }


    IEnumerator LoadScene()
    {
        SceneManager.LoadSceneAsync(1);
        yield break;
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
        // Requires args[1] to parse as true, for example "True"; a missing argument or "1" fails.
        if (args.Length >= 2 && bool.TryParse(args[1], out bLogined) && bLogined)
            return true;
        UnityEngine.Debug.LogError("Command line args error.");
        return false;
    }
}
