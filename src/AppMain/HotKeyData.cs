/*
 * Keeps the hotkey slots in one static HotKeySet, stored as HotKey.json under the data path.
 * Json2Instance loads it, or builds the defaults when the file is missing or unreadable, and
 * Instance2Json writes it back. Slot i pairs keysListener[i], the key pressed with mainKey, with
 * models[i], which holds what the slot plays and its icon. HotKeyManager reads both lists by the
 * same index.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AppMain
{
    public enum HotKeyType
    {
        Action,
        L2dAction
    }

    public enum MainKeyType
    {
        /// <summary>
        /// Alt is the zero value, so a mainKey text that fails to parse as a MainKeyType is read as
        /// Alt.
        /// </summary>
        Alt,
        Ctrl,
        Shift,
        Enter,
        Space,
        None
    }

    /// <summary>The hotkey slots: slot i fires with mainKey + keysListener[i].</summary>
    public static class HotKeyData
    {
        const string FILE = "/HotKey.json";
        static readonly string[] Keys = { "q", "w", "e", "r", "t", "y", "u", "i" };

        public static bool isSetting;
        public static HotKeySet data;

        public static void Json2Instance()
        {
            data = JsonStore.Load<HotKeySet>(FILE);
            if (data == null)
            {
                data = new HotKeySet();
                // The defaults are eight slots, q through i. Each has an empty type, so a default
                // slot plays nothing, and its icon is <i>.png.
                for (int i = 0; i < Keys.Length; i++)
                {
                    data.keysListener.Add(Keys[i]);
                    data.models.Add(new ModelHotKey("") { keycode = Keys[i], icon = FilePath.DataPath + "/HotKey/" + i + ".png" });
                }
            }
        }

        public static void Instance2Json()
        {
            JsonStore.Save(FILE, data);
        }
    }

    [Serializable]
    public class HotKeySet
    {
        public string mainKey = MainKeyType.Alt.ToString();
        public List<string> keysListener = new List<string>();
        public List<ModelHotKey> models = new List<ModelHotKey>();

        // The slot keeps its icon path; the file goes, and its folder is ready for the next icon.
        public void ClearItemIcon(int index)
        {
            string icon = models[index].icon;
            if (string.IsNullOrEmpty(icon))
            {
                return;
            }
            if (File.Exists(icon))
            {
                File.Delete(icon);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(icon));
        }
    }

    [Serializable]
    public class ModelHotKey
    {
        public string name;
        public string type = "";
        public string mapId = "";
        public string icon = "";
        public string keycode = "";

        public ModelHotKey(string name)
        {
            this.name = name;
        }
    }
}
