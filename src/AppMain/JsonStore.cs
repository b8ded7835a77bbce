using System;
using System.IO;
using UnityEngine;

namespace AppMain
{
    /// <summary>The data stores' JSON files under FilePath.DataPath, read and written with JsonUtility.</summary>
    static class JsonStore
    {
        /// <summary>Null when the file is missing or unreadable; the caller supplies its defaults.</summary>
        public static T Load<T>(string file) where T : class
        {
            string path = FilePath.DataPath + file;
            try
            {
                if (File.Exists(path))
                {
                    return JsonUtility.FromJson<T>(File.ReadAllText(path));
                }
            }
            catch (Exception e)
            {
                Debug.LogError(path + ": " + e);
            }
            return null;
        }

        public static void Save(string file, object data)
        {
            if (data == null)
            {
                return;
            }
            Directory.CreateDirectory(FilePath.DataPath);
            File.WriteAllText(FilePath.DataPath + file, JsonUtility.ToJson(data, true));
        }
    }
}
