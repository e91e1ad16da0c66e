// Stand-in for the outside unzip library Com.Tytte.Dk (not served by any registry): the one call
// the program makes, handed on to DotNetZip. An entry that would land outside the folder is refused.
using System.IO;
using Ionic.Zip;

namespace Com.Tytte.Dk
{
    public static class SimpleUnZipper
    {
        public static void UnZipTo(string zipFile, string folder)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (ZipFile zip = ZipFile.Read(zipFile))
            {
                foreach (ZipEntry e in zip)
                {
                    if (!Path.GetFullPath(Path.Combine(root, e.FileName)).StartsWith(root)) throw new IOException("Entry outside the folder: " + e.FileName);
                }
                zip.ExtractAll(folder, ExtractExistingFileAction.OverwriteSilently);
            }
        }
    }
}
