using UnityEngine;

/// <summary>The View's backdrops: the children of the root object "Scenes", one shown at a time.</summary>
public static class ScenesManager
{
    public static int curIndex;

    public static void ActiveScene(int index)
    {
        Transform scenes = GameObject.Find("Scenes")?.transform;
        if (scenes != null && (index < 0 || index >= scenes.childCount))
        {
            Debug.LogWarning("No scene " + index + " (" + scenes.childCount + " scenes)");
            return;
        }
        curIndex = index;
        for (int i = 0; scenes != null && i < scenes.childCount; i++)
            scenes.GetChild(i).gameObject.SetActive(i == index);
        Debug.Log("Scene " + index + (scenes != null ? ": " + scenes.GetChild(index).name : ""));
    }
}
