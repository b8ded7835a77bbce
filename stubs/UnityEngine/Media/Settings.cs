// Stand-in for Unity's SystemInfo, QualitySettings and Screen.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        static string id;
        public static string deviceUniqueIdentifier => id ??= Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(MachineKey()))).ToLowerInvariant();
        static string MachineKey()
        {
            try { var m = File.ReadAllText("/etc/machine-id").Trim(); if (m.Length > 0) return m; } catch (Exception) { }
            return Environment.MachineName;
        }
    }

    public static class QualitySettings
    {
        static int aa;
        public static int antiAliasing { get => aa; set => aa = value >= 8 ? 8 : value >= 4 ? 4 : value >= 2 ? 2 : 0; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720 until SetResolution is called, unlike Unity, which reports the real
        /// window size.
        /// </summary>
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width; Screen.height = height; fullScreen = fullscreen;
        }
    }
}
