// Stand-in for the Windows comdlg32.dll open-file dialog: it answers with the console's `file` choice (Desktop.NextOpenFile).
using System.IO;
using UnityEngine;

public static class Comdlg32
{
    public static bool GetOpenFileName(OpenFileName ofn)
    {
        // Unlike Windows, no dialog is shown: Desktop.NextOpenFile answers this one call.
        string path = Desktop.NextOpenFile;
        Desktop.NextOpenFile = null;
        string filter = ofn.filter?.Split('\0')[0];
        if (string.IsNullOrEmpty(path))
        {
            Debug.Log("Open-file dialog (" + filter + "): cancelled");
            return false;
        }
        path = Path.GetFullPath(path);
        if ((ofn.flags & 0x1000) != 0 && !File.Exists(path))
        {
            Debug.Log("Open-file dialog (" + filter + "): no file " + path + ", cancelled");
            return false;
        }
        ofn.file = path;
        ofn.fileTitle = Path.GetFileName(path);
        Debug.Log("Open-file dialog (" + filter + "): " + path);
        return true;
    }
}
