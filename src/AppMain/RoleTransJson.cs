/*
 * Keeps one saved camera view per role id in a static RoleTransSet stored as RoleTrans.json, which
 * is empty when the file is missing or unreadable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AppMain
{
    /// <summary>The camera view saved per role id.</summary>
    public static class RoleTransJson
    {
        const string FILE = "/RoleTrans.json";

        public static RoleTransSet data;

        public static void Json2Instance()
        {
            data = JsonStore.Load<RoleTransSet>(FILE) ?? new RoleTransSet();
        }

        public static void Instance2Json()
        {
            JsonStore.Save(FILE, data);
        }
    }

    [Serializable]
    public class RoleTransSet
    {
        public List<RoleTrans> roleTranss = new List<RoleTrans>();

        /// <summary>
        /// Appends without looking for an entry that has the same id.
        /// </summary>
        public void AddItem(string id, Vector3 pos, Vector3 ang, float size)
        {
            roleTranss.Add(new RoleTrans { id = id, playerPos = pos, playerAng = ang, playerSize = size });
        }
    }

    [Serializable]
    public class RoleTrans
    {
        public string id;
        /// <summary>
        /// ViewInteractive applies these three values to the camera as its position, Euler angles
        /// and orthographic size.
        /// </summary>
        public Vector3 playerPos;
        public Vector3 playerAng;
        public float playerSize;
    }
}
