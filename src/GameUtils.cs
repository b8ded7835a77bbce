// Small app-wide helpers: whether closing the window may quit the app, and file digests.
using System;
using System.IO;
using System.Security.Cryptography;

public static class GameUtils
{
    public static bool WantToQuit { get; private set; } = true;

    public static void SetWantToQuit(bool want) => WantToQuit = want;

    public static string GetMD5Hash(string file)
    {
        using var stream = File.OpenRead(file);
        return Convert.ToHexStringLower(MD5.HashData(stream));
    }
}
