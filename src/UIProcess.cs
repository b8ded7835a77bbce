/*
 * Starts listening on CdMsg.ProcessChannel when woken, and GetInstance lazily finds and caches the
 * scene's UIProcess.
 */
using UnityEngine;

/// <summary>Marks the process that shows the menu.</summary>
public class UIProcess : MonoBehaviour
{
    static UIProcess instance;

    void Awake()
    {
        CdMsg.ProcessChannel.Listen();
    }

    public static UIProcess GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<UIProcess>();
        }
        return instance;
    }
}
