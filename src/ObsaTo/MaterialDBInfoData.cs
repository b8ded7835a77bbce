/*
 * Keeps one checksum record per material id in a static set that Json2Instance loads from
 * MaterialDB.json through JsonStore and Instance2Json writes back. Callers must load before
 * touching data, and a null load result starts an empty set.
 */
using System;
using System.Collections.Generic;
using AppMain;

namespace ObsaTo
{
    /// <summary>The checksums of the materials downloaded so far.</summary>
    public static class MaterialDBInfoData
    {
        const string FILE = "/MaterialDB.json";

        public static MaterialDBInfoSet data;

        /// <summary>
        /// Until this runs, data is null.
        /// </summary>
        public static void Json2Instance()
        {
            data = JsonStore.Load<MaterialDBInfoSet>(FILE) ?? new MaterialDBInfoSet();
        }

        public static void Instance2Json()
        {
            JsonStore.Save(FILE, data);
        }
    }

    [Serializable]
    public class MaterialDBInfoSet
    {
        public List<MaterialDBInfo> infos = new List<MaterialDBInfo>();

        // One record per id: a new download replaces the old record.
        public void AddItem(MaterialDBInfo info)
        {
            infos.RemoveAll(i => i.id == info.id);
            infos.Add(info);
        }

        public MaterialDBInfo GetMaterialInfo(int id)
        {
            // Returns null when no record has that id.
            return infos.Find(i => i.id == id);
        }
    }

    [Serializable]
    public class MaterialDBInfo
    {
        public int id;
        public string checksum;
    }
}
