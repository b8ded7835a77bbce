/*
 * Holds the roles made from PSDs in one static CustomRoleSet, which Json2Instance reads from a
 * JSON file through JsonStore and Instance2Json writes back. The data field is null until
 * Json2Instance runs, and a load that yields null gives an empty set. Roles are found and removed
 * by their id, which is a new GUID for each constructed role. Each role's files sit in a folder
 * named by modelAddress under the data path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AppMain
{
    /// <summary>The roles made from a PSD, newest first.</summary>
    public static class CustomRoleData
    {
        const string FILE = "/CustomRole.json";

        /// <summary>
        /// Shared by every caller, and changes reach the file only when Instance2Json is called.
        /// </summary>
        public static CustomRoleSet data;
        public static string selId;
        public static string createId;
        public static string cacheModelAdress;

        public static void Json2Instance()
        {
            data = JsonStore.Load<CustomRoleSet>(FILE) ?? new CustomRoleSet();
        }

        public static void Instance2Json()
        {
            JsonStore.Save(FILE, data);
        }
    }

    [Serializable]
    public class CustomRoleSet
    {
        public List<CustomRole> roles = new List<CustomRole>();

        // At the front: callers address the role just added as index 0.
        public void AddItem(CustomRole role)
        {
            roles.Insert(0, role);
        }

        public void RemoveItem(int index)
        {
            // Removes by position, and an index outside the list throws
            // ArgumentOutOfRangeException.
            roles.RemoveAt(index);
        }

        public void RemoveItem(string id)
        {
            // Removes every role with that id, and does nothing when none has it.
            roles.RemoveAll(r => r.id == id);
        }

        public CustomRole FindRole(string id)
        {
            // Returns the first role with the id, or null when there is none.
            return roles.Find(r => r.id == id);
        }

        public bool FindRole(string id, out CustomRole role)
        {
            role = FindRole(id);
            return role != null;
        }
    }

    [Serializable]
    public class CustomRole
    {
        public string id;
        public string name;
        public string modelAddress;
        public int version = 2;
        public Color yachiColor = new Color(1, 1, 1, 1);
        public Color zuiOutlineColor = new Color(0.36862746f, 0.22352941f, 0.22352941f, 1);
        public Color skinColor;
        public Color mouthColor;
        public float zuiOutlineWidth = 0.1f;
        public float skinWidth;
        public string paramName;
        public string curParam;
        public List<ModelParam> modelParams = new List<ModelParam>();

        // caseid is the conversion service's case, which names the model folder.
        public CustomRole(string name, string caseid)
        {
            this.name = name;
            modelAddress = caseid;
            // Each constructed role gets a fresh id, so two roles with the same name and case stay
            // apart.
            id = Guid.NewGuid().ToString();
        }

        // The folder follows modelAddress, which changes when the PSD is replaced.
        public virtual string dir
        {
            // Being virtual, a subclass can move the folder, and fbx, facetex, bodytex and icon
            // all follow it because they are built from dir on each read.
            get { return FilePath.DataPath + "/CustomRole/" + modelAddress; }
        }

        public string fbx => dir + "/model.fbx";
        public string facetex => dir + "/face.png";
        public string bodytex => dir + "/body.png";
        public string icon => dir + "/icon.png";
    }

    /// <summary>The shipped PSD roles, read from defaultRes/DefaultCustomRoleSet.json.</summary>
    [Serializable]
    public class BundleCustomRoleSet
    {
        public List<BundleCustomRole> roles = new List<BundleCustomRole>();

        public bool FindRole(string id, out BundleCustomRole role)
        {
            // Works like CustomRoleSet.FindRole: it returns the first match, or sets role to null
            // and returns false when there is none.
            role = roles.Find(r => r.id == id);
            return role != null;
        }
    }
}
