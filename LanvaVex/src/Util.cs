/*
 * Works on files by path and keeps no state. It computes a file's MD5 as lower-case hex and
 * compares it with an expected value. It also extracts zip archives in two ways and copies a
 * directory tree recursively, overwriting existing targets.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Text;
using System.IO;
using Ionic.Zip;

namespace LanvaVex
{
    /// <summary>
    /// Classe del modulo dei controlli
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Ottiene l'MD5 di un file
        /// </summary>
        /// <param name="fileName">percorso completo al file</param>
        /// <returns>la stringa md5</returns>
        public static string GetMD5FromFile(string fileName)
        {
            // ComputeHash reads the whole stream, which is closed right after. Each byte then
            // becomes two lower-case hex digits, giving 32 characters.
            FileStream file1 = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            MD5CryptoServiceProvider md5CSP = new MD5CryptoServiceProvider();
            byte[] retVal = md5CSP.ComputeHash(file1);
            file1.Close();

            StringBuilder strBuilder = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                strBuilder.Append(retVal[i].ToString("x2"));
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// An empty expected value counts as a match and no hash is computed. Otherwise the hex
        /// strings compare case-insensitively, so upper-case and lower-case forms of one hash
        /// match.
        /// </summary>
        public static bool CheckFileMD5(string filename, string md5)
        {
            if (md5 != "")
            {
                string mymd5 = Util.GetMD5FromFile(filename);
                if (md5.ToLower() == mymd5.ToLower())
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the destination if needed. Returns false when the zip is missing or extraction
        /// throws.
        /// </summary>
        public static bool Unzip(string filename, string DestDir)
        {
            if (!File.Exists(filename)) return false;

            if (!Directory.Exists(DestDir)) Directory.CreateDirectory(DestDir);

            try
            {
                Com.Tytte.Dk.SimpleUnZipper.UnZipTo(filename, DestDir);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static bool Unzip2(string filename, string DestDir)
        {
            if (!File.Exists(filename)) return false;

            if (!Directory.Exists(DestDir)) Directory.CreateDirectory(DestDir);

            try
            {
                // root ends with exactly one separator, so C:\out and C:\out\ both become C:\out\,
                // and a sibling such as C:\out2 fails the prefix test.
                string root = Path.GetFullPath(DestDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                using (ZipFile zip = ZipFile.Read(filename))
                {
                    foreach (ZipEntry e in zip)
                    {
                        // An entry such as ..\x.txt resolves outside root and ends the whole
                        // extraction with false. Entries extracted before it stay on disk.
                        if (!Path.GetFullPath(Path.Combine(root, e.FileName)).StartsWith(root)) return false;
                        e.Extract(DestDir, ExtractExistingFileAction.OverwriteSilently);
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies Src into Dst recursively, creating directories as needed and overwriting files. A
        /// missing Src does nothing. Dst must be non-empty, as its last character is read.
        /// </summary>
        public static void copyDirectory(string Src, string Dst)
        {
            if (Directory.Exists(Src))
            {
                if (Dst[Dst.Length - 1] != Path.DirectorySeparatorChar)
                    Dst += Path.DirectorySeparatorChar;
                if (!Directory.Exists(Dst))
                {
                    Directory.CreateDirectory(Dst);
                }
                String[] Files = Directory.GetFileSystemEntries(Src);
                foreach (string Element in Files)
                {
                    // Sub directories 
                    if (Directory.Exists(Element))
                    {
                        if (Directory.Exists(Dst + Path.GetFileName(Element)))
                        {
                            DirectoryInfo dirinfo = new DirectoryInfo(Dst + Path.GetFileName(Element));

                            // The XOR removes only the Hidden flag: Hidden|Archive becomes
                            // Archive.
                            if ((dirinfo.Attributes & FileAttributes.Hidden) > 0)
                                dirinfo.Attributes = dirinfo.Attributes ^ FileAttributes.Hidden;
                        }

                        copyDirectory(Element, Dst + Path.GetFileName(Element));

                    }
                    // Files in directory 
                    else
                    {
                        // The existing target's Hidden flag is removed first, so the overwriting
                        // copy below does not meet a hidden file. Other attributes are kept.
                        if (File.Exists(Dst + Path.GetFileName(Element)))
                        {
                            FileInfo attrFileInfo = new FileInfo(Dst + Path.GetFileName(Element));

                            if ((attrFileInfo.Attributes & FileAttributes.Hidden) > 0)
                                attrFileInfo.Attributes = attrFileInfo.Attributes ^ FileAttributes.Hidden;
                        }
                        File.Copy(Element, Dst + Path.GetFileName(Element), true);
                    }
                }
            }
        }
    }
}
