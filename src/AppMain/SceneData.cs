using System;
using UnityEngine;

namespace AppMain
{
    /// <summary>The last scene: role, camera and scene index, restored at the next start.</summary>
    public static class SceneData
    {
        const string FILE = "/Scene.json";

        public static SceneSet data;

        public static void Json2Instance()
        {
            data = JsonStore.Load<SceneSet>(FILE) ?? new SceneSet();
            if (data.cache == null)
            {
                // No role yet; the camera stays where the scene put it.
                data.cache = new SceneCache();
                Camera cam = Camera.main;
                if (cam != null)
                {
                    data.cache.camIsOrt = cam.orthographic;
                    data.cache.camPos = cam.transform.position;
                    data.cache.camRot = cam.transform.rotation;
                    data.cache.camSize = cam.orthographicSize;
                }
            }
        }

        public static void Instance2Json()
        {
            JsonStore.Save(FILE, data);
        }
    }

    [Serializable]
    public class SceneSet
    {
        public SceneCache cache;
    }

    [Serializable]
    public class SceneCache
    {
        // A RoleType number, -1 = none.
        public int roleType = -1;
        // A number for built-in roles, an id otherwise.
        public string roleIndex = "";
        public string roleName = "";
        public int tabIndex;
        public bool camIsOrt;
        public Vector3 camPos = new Vector3(0, 1, -10);
        public Quaternion camRot = Quaternion.identity;
        public float camSize = 5;
        public int sceneIndex;
    }
}
