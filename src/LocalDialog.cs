// The native open-file dialog (comdlg32); it fills file (full path) and fileTitle.
public enum DialogType { Open }

public static class LocalDialog
{
    public static bool ShowDialog(OpenFileName ofn, DialogType type) => type == DialogType.Open && Comdlg32.GetOpenFileName(ofn);
}
