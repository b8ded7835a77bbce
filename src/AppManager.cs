/*
 * Unity component that, in Awake, stores itself in a static field and gathers the app's managers,
 * then exposes each one through a static property that throws if no instance has been stored. The
 * version, BI and FSM managers are looked up among this object's children, and Awake throws when
 * one is missing, so the scene hierarchy must carry them. The force-update and MD managers are
 * created directly. Order matters: the MD manager is built last, after
 * Login.UserData.Json2Instance has run.
 */
using System;
using ForceUpdate;
using JYCommon;
using ObsaTo;
using UnityEngine;

public class AppManager : MonoBehaviour
{
    /// <summary>
    /// Stays null until Awake runs, so every static property below throws if it is read before
    /// then.
    /// </summary>
    public static AppManager appAppManager = null;
    private MDManager m_MDManager;
    private FsmManager m_Fsm;
    private ForceUpdateManager m_ForceUpdateManager;
    private AppVersionManager m_AppVersion;
    private BIManager m_Bi;

    /// <summary>
    /// The instance is stored first. If a later child lookup throws, the remaining init steps are
    /// skipped, and those fields stay null while the static properties keep returning them without
    /// error.
    /// </summary>
    private void Awake()
    {
        appAppManager = this;
        InitAppVersion();
        InitForceUpdateManager();
        InitBI();
        InitBugReport();
        InitFsm();

        InitMDManager();
    }

    /// <summary>
    /// Only the instance is checked, not the field, so this can still return null when Awake
    /// stopped partway.
    /// </summary>
    public static MDManager MDManager
    {
        get
        {
            if (appAppManager == null)
            {
                throw new InvalidOperationException("Game manager instance doesn't exist.");
            }
            return appAppManager.m_MDManager;
        }
    }

    public static FsmManager Fsm
    {
        get
        {
            if (appAppManager == null)
            {
                throw new InvalidOperationException("Game manager instance doesn't exist.");
            }
            return appAppManager.m_Fsm;
        }
    }

    public static ForceUpdateManager ForceUpdateManager
    {
        get
        {
            if (appAppManager == null)
            {
                throw new InvalidOperationException("Game manager instance doesn't exist.d");
            }
            return appAppManager.m_ForceUpdateManager;
        }
    }

    public static AppVersionManager AppVersion
    {
        get
        {
            if (appAppManager == null)
            {
                throw new InvalidOperationException("Game manager instance doesn't exist.");
            }
            return appAppManager.m_AppVersion;
        }
    }

    public static BIManager BI
    {
        get
        {
            if (appAppManager == null)
            {
                throw new InvalidOperationException("Game manager instance doesn't exist.");
            }
            return appAppManager.m_Bi;
        }
    }


    private void InitMDManager()
    {
        m_MDManager = new MDManager();
        // Runs between construction and Init, so Init sees the user data already prepared.
        Login.UserData.Json2Instance();
        m_MDManager.Init();
    }

    private void InitForceUpdateManager()
    {
        m_ForceUpdateManager = new ForceUpdateManager();
    }

    private void InitAppVersion()
    {
        // GetComponentInChildren searches this GameObject and its active descendants.
        m_AppVersion = GetComponentInChildren<AppVersionManager>();
        if (m_AppVersion == null)
        {
            throw new NullReferenceException("You don't have a AppVersionManager along with the game manager.");
        }
    }

    private void InitBI()
    {
        m_Bi = GetComponentInChildren<BIManager>();
        if (m_Bi == null)
        {
            throw new NullReferenceException("You don't have a BIManager along with the game manager.");
        }
    }

    private void InitBugReport()
    {
    }

    private void InitFsm()
    {
        m_Fsm = GetComponentInChildren<FsmManager>();
        if (m_Fsm == null)
        {
            throw new NullReferenceException("You don't have a FSM component along with the game manager.");
        }
    }

    /// <summary>
    /// Static, so any code can quit without holding a reference to the instance.
    /// </summary>
    public static void QuitGame()
    {
        Application.Quit();
    }


    /// <summary>
    /// ContextMenu lets this be run from the component's Inspector menu; it requests both the ICON
    /// and RES items for one id, with no callbacks.
    /// </summary>
    [ContextMenu("TestDownload")]
    public void TestLoadAsset()
    {
        MDManager.StartDownload(52161, MaterialItemType.ICON, null, null);
        MDManager.StartDownload(52161, MaterialItemType.RES, null, null);
    }
}
