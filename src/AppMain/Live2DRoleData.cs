/*
 * Keeps the imported Live2D roles in one static Live2DRoleSet stored as Live2DRole.json.
 * Json2Instance falls back to an empty set when the file is missing or unreadable, and each role's
 * files sit in a folder named by its id.
 */
using System;
using System.Collections.Generic;

namespace AppMain
{
    /// <summary>The imported Live2D models, newest first.</summary>
    public static class Live2DRoleData
    {
        const string FILE = "/Live2DRole.json";

        public static Live2DRoleSet data;
        // The role whose expression mapping is open, -1 = none.
        public static int editingIndex = -1;

        public static void Json2Instance()
        {
            data = JsonStore.Load<Live2DRoleSet>(FILE) ?? new Live2DRoleSet();
        }

        public static void Instance2Json()
        {
            JsonStore.Save(FILE, data);
        }
    }

    [Serializable]
    public class Live2DRoleSet
    {
        public List<Live2DRole> roles = new List<Live2DRole>();

        public void AddItem(Live2DRole role)
        {
            // Inserting at 0 moves every existing role one index up, so lookups that must survive
            // an import go by id, as hotkey mapIds do.
            roles.Insert(0, role);
        }

        public void RemoveItem(int index)
        {
            roles.RemoveAt(index);
        }
    }

    [Serializable]
    public class Live2DRole
    {
        public string id;
        public string name;
        public RuntimeConfig runtimeConfigInfo;

        public Live2DRole(string name, string id)
        {
            this.name = name;
            this.id = id;
        }

        // Paths follow the current id, which callers replace after construction.
        public string dir => FilePath.DataPath + "/Live2DRole/" + id;
        public string json => dir + "/main.model3.json";
        public string motions => dir + "/motions";
        public string icon => dir + "/icon.png";
    }
}
