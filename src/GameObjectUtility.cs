// Builds UI objects from Resources prefabs and finds named objects deep in a hierarchy.
using UnityEngine;

public class GameObjectUtility
{
    public static GameObjectUtility Instance { get; } = new GameObjectUtility();

    // The copy keeps the prefab's name (no "(Clone)"), so paths read as the prefab files do.
    public GameObject CreateGameObject(string resPath, Transform parent)
    {
        var prefab = Resources.Load(resPath) as GameObject;
        if (prefab == null)
        {
            Debug.LogError("No prefab at Resources/" + resPath);
            return null;
        }
        var go = Object.Instantiate(prefab, parent);
        go.name = prefab.name;
        return go;
    }

    // Searches all descendants, inactive ones too, and sets the found object's active state to the flag.
    public GameObject FindGameObjectInChildren(GameObject root, string name, bool active = true)
    {
        var t = Find(root.transform, name);
        if (t == null)
        {
            Debug.LogError("No child " + name + " under " + root.name);
            return null;
        }
        t.gameObject.SetActive(active);
        return t.gameObject;
    }

    static Transform Find(Transform t, string name)
    {
        foreach (Transform c in t)
        {
            if (c.name == name) return c;
            var hit = Find(c, name);
            if (hit != null) return hit;
        }
        return null;
    }
}
