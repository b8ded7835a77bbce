// Stand-in for the in-house ObsaTo.HotUpdate zip helper.
using System.IO.Compression;

namespace ObsaTo.HotUpdate
{
    public static class ZipUtils
    {
        public static void UnZip(string zipFile, string targetDir) => ZipFile.ExtractToDirectory(zipFile, targetDir, true);
    }
}
