using System;
using System.Collections.Generic;

namespace AppMain
{
    /// <summary>The imported VRM and MMD models, newest first.</summary>
    public static class VRMRoleData
    {
        const string FILE = "/VRMRole.json";

        public static VRMRoleSet data;
        // The role whose expression mapping is open, -1 = none.
        public static int editingIndex = -1;

        public static void Json2Instance()
        {
            data = JsonStore.Load<VRMRoleSet>(FILE) ?? new VRMRoleSet();
        }

        public static void Instance2Json()
        {
            JsonStore.Save(FILE, data);
        }
    }

    [Serializable]
    public class VRMRoleSet
    {
        public List<VRMRole> roles = new List<VRMRole>();

        public void AddItem(VRMRole role)
        {
            roles.Insert(0, role);
        }

        public void RemoveItem(int index)
        {
            roles.RemoveAt(index);
        }
    }

    [Serializable]
    public class VRMRole
    {
        public string id;
        public string name;
        // The model's file name in dir; an MMD model keeps its own, as its folder is copied whole.
        public string file;
        public bool isMMD;
        public RuntimeConfig runtimeConfigInfo;

        public VRMRole(string name, string id, string extension)
        {
            this.name = name;
            this.id = id;
            file = name + "." + extension;
            isMMD = !string.Equals(extension, "vrm", StringComparison.OrdinalIgnoreCase);
        }

        // Paths follow the current id, which callers replace after construction.
        public string dir => FilePath.DataPath + "/VRMRole/" + id;
        public string vrm => dir + "/" + file;
        public string icon => dir + "/icon.png";
    }
}
