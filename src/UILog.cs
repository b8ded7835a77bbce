/*
 * Lazily creates one shared instance, reached through Instance, that carries a single content
 * string.
 */
using UnityEngine;

internal class UILog
{
    private static UILog instance;
    public static UILog Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new UILog();
            }
            return instance;
        }
    }

    public string content;
}
