// Reads a text data file as its non-blank lines.
using System.IO;
using System.Linq;
using UnityEngine;

public static class TxtUtility
{
    public static string[] ReadTxtLine(string path)
    {
        if (!File.Exists(path))
        {
            Debug.LogWarning("No file " + path);
            return new string[0];
        }
        return File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
    }
}
