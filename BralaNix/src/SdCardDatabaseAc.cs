/*
 * Reads the version of the AC database stored on the SD card and compares it with other database
 * versions. Read clears the read flag and calls ReadInfo, which tries db2.hex first: it decodes
 * the first 32 bytes with UnCrypt plus UnCryptDatabase2 and, if a header signature matches, takes
 * the version, patch, revision and a date from fixed offsets. When db2.hex is missing or its
 * signature does not match, db.hex is decoded with UnCrypt plus UnCryptDatabase and accepted if it
 * carries an ASCII marker at offset 13. Until a read succeeds, the version members report 0 or
 * empty strings.
 */
using System;
using System.Linq;
using System.IO;

namespace BralaNix
{
    class SdCardDatabaseAc:SdCardContent
    {
        public static string file_db = "db.hex";
        public static string file_db2 = "db2.hex";

        public enum DbAceType : int
        {
            TYPE_1 = 0,
            TYPE_2 = 1
        }

        /// <summary>
        /// Set only by a successful ReadInfo or a parsable version string; every version getter
        /// checks it first.
        /// </summary>
        private bool version_readed;
        private UInt32 version;
        private string version_date = "";
        private UInt32 patch;
        private UInt32 revision;
        public UInt32 Version
        {
            get
            {
                // Unread content reports 0, so it compares lower than any read version above 0.
                return (version_readed) ? version : 0;
            }
        }
        public override string VersionStr
        {
            get
            {
                return (version_readed) ? version.ToString() : "";
            }
        }
        public override string VersionLongStr {
            get
            {
                if (version_readed)
                {
                    return "Version: " + version.ToString() + "." + patch.ToString()
                        + " [" + revision.ToString() + "]" + "\nDate: " + version_date;
                }
                return "";
            }
        }
        public override string[] LanguageList
        {
            get
            {
                // Lists every language in Languages.language_index rather than anything read from
                // the card.
                return Languages.language_index.Values.ToArray();
            }
        }

        public SdCardDatabaseAc(string sd_path)
            : base(SdCardContent.sd_content_dbace, sd_path)
        { 
        }

        /// <summary>
        /// Builds a content that carries only a version for comparison; an unparsable string leaves
        /// it unread, so its Version is 0.
        /// </summary>
        public SdCardDatabaseAc(string sd_path, string version_str)
            : base(SdCardContent.sd_content_dbace, sd_path)
        {
            version_readed = UInt32.TryParse(version_str, out version);
        }
        
        public override bool Read()
        {
            this.version_readed = false;

                ReadInfo(this.SdRoot);

            return version_readed;
        }
        public override int CompareVersion(string other_ver)
        {
            // The temporary object reuses this SdRoot but never reads the card.
            return CompareVersion(new SdCardDatabaseAc(SdRoot, other_ver));
        }
        public override int CompareVersion(SdCardContent other)
        {
            // Precondition: other must be an SdCardDatabaseAc; for any other type the cast yields
            // null and the next line throws NullReferenceException.
            SdCardDatabaseAc other_db_ace = other as SdCardDatabaseAc;
            if (this.Version < other_db_ace.Version) return -1;
            if (this.Version > other_db_ace.Version) return 1;
            return 0;
        }

        private void ReadInfo(string sd_root_path)
        {
            string path = Path.Combine(sd_root_path, file_db);
            string path2 = Path.Combine(sd_root_path, file_db2);
            if (File.Exists(path2))
            {

                    FileStream file = null;
                    try
                    {
                        file = new FileStream(path2, FileMode.Open, FileAccess.Read);
                        byte[] buffer = new byte[32];
                        // A file shorter than 32 bytes leaves the tail of the buffer zeroed, and
                        // only the bytes actually read are decoded.
                        int readed = file.Read(buffer, 0, 32);
                        SdCardCrypt.UnCrypt(ref buffer, readed);
                        SdCardCrypt.UnCryptDatabase2(ref buffer, readed);
                        // Decoded header layout: signature at offset 0, 32-bit revision at 4,
                        // 16-bit version at 8, 16-bit patch at 10 and eight date characters at 24.
                        if (Utilities.Read32(buffer, 0) == FileHeaderSign.header_sign["db_ace"])
                        {
                                string str = Utilities.ReadStr(buffer, 24, 8);
                                // Splits the eight characters as 2/2/4, so "12345678" becomes
                                // "12/34/5678".
                                version_date = str.Substring(0, 2) + "/" + str.Substring(2, 2) + "/" + str.Substring(4, 4);
                                version = Utilities.Read16(buffer, 8);
                                patch = Utilities.Read16(buffer, 10);
                                revision = Utilities.Read32(buffer, 4);
                                version_readed = true;
                        }

                    }
                    finally
                    {
                        // If opening or reading throws, the stream is still closed here and the
                        // exception then propagates out of Read.
                        if (file != null) file.Close();
                    }

            }
            // Falls back to the older db.hex when db2.hex is missing or its header did not match;
            // patch and revision are not set on this path.
            if (!version_readed && File.Exists(path))
            {
                FileStream file = null;
                try
                {
                    file = new FileStream(path, FileMode.Open, FileAccess.Read);
                    byte[] buffer = new byte[32];
                    int readed = file.Read(buffer, 0, 32);
                    SdCardCrypt.UnCrypt(ref buffer, readed);
                    SdCardCrypt.UnCryptDatabase(ref buffer, readed);
                    if (Utilities.ReadStr(buffer, 13, 9) == "123456789")
                    {
                        string str = Utilities.ReadStr(buffer, 22, 8);
                        version_date = str.Substring(0, 2) + "/" + str.Substring(2, 2) + "/" + str.Substring(4, 4);
                        // The older format holds a single version byte at offset 12, just before
                        // the marker.
                        version = buffer[12];
                        version_readed = true;
                    }
                }
                finally
                {
                    if (file != null) file.Close();
                }

            }

        }
    }
}
