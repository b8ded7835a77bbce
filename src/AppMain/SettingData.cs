/*
 * Keeps the user settings in one static SettingSet stored as Setting.json and exposes each field
 * as a property. A read loads the file first if nothing is loaded yet. Each write saves the whole
 * set at once, so every change reaches the file as it is made.
 */
using System;

namespace AppMain
{
    /// <summary>User settings; every setter saves the file.</summary>
    public static class SettingData
    {
        const string FILE = "/Setting.json";

        [Serializable]
        public class SettingSet
        {
            public bool globalHotKeyEnable;
            public int cameraIndex;
            public int cameraResolutionIndex;
            public bool cropEnable;
            public bool autoWinkEnable;
            public bool cameraShowEnable = true;
            public int eyeLevelIndex;
        }

        static SettingSet set;

        // Only the View calls Json2Instance; elsewhere the first read loads the file.
        static SettingSet Set
        {
            get
            {
                if (set == null)
                {
                    // Json2Instance always leaves set non-null. Its defaults have every flag off
                    // and every index at 0, except cameraShowEnable, which starts true.
                    Json2Instance();
                }
                return set;
            }
        }

        public static void Json2Instance()
        {
            // Called again, this replaces the in-memory set with the file's contents.
            set = JsonStore.Load<SettingSet>(FILE) ?? new SettingSet();
        }

        static void Save()
        {
            JsonStore.Save(FILE, set);
        }

        public static bool GlobalHotKeyEnable { get => Set.globalHotKeyEnable; set { Set.globalHotKeyEnable = value; Save(); } }
        public static int CameraIndex { get => Set.cameraIndex; set { Set.cameraIndex = value; Save(); } }
        public static int CameraResolutionIndex { get => Set.cameraResolutionIndex; set { Set.cameraResolutionIndex = value; Save(); } }
        public static bool CropEnable { get => Set.cropEnable; set { Set.cropEnable = value; Save(); } }
        public static bool AutoWinkEnable { get => Set.autoWinkEnable; set { Set.autoWinkEnable = value; Save(); } }
        public static bool CameraShowEnable { get => Set.cameraShowEnable; set { Set.cameraShowEnable = value; Save(); } }
        public static int EyeLevelIndex { get => Set.eyeLevelIndex; set { Set.eyeLevelIndex = value; Save(); } }
    }
}
