// Stand-in for the outside unzip library Com.Tytte.Dk (not served by any registry): the one call
// the program makes, handed on to DotNetZip.
using Ionic.Zip;

namespace Com.Tytte.Dk
{
    public static class SimpleUnZipper
    {
        public static void UnZipTo(string zipFile, string folder)
        {
            using (ZipFile zip = ZipFile.Read(zipFile))
            {
                zip.ExtractAll(folder, ExtractExistingFileAction.OverwriteSilently);
            }
        }
    }
}
