// Stand-in for the in-house ObsaTo.HotUpdate folder names, joined to FilePath.DownloadPath.
namespace ObsaTo.HotUpdate
{
    public static class DownloadConst
    {
        public const string DOWNLOAD_DIR = "/Download/";
        public const string UPDATE_DIR = "/Update/";
    }
}
