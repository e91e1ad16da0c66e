/*
 * Reads the bus board firmware version from the header of appio.bin under the SD root and compares
 * versions field by field. Read clears the read flag and calls ReadInfo, which opens the file,
 * undoes SdCardCrypt.UnCrypt over the bytes actually read, checks a 32-bit signature at offset 0
 * and then fills the four version fields. The second constructor builds an instance from text, so
 * CompareVersion(string) can compare against a version string by wrapping it in a temporary object
 * rooted at the same SD path. Version and VersionStr give zeros and an empty string until a read
 * or parse succeeds.
 */
using System;
using System.IO;

namespace BralaNix
{
    /// <summary>
    /// Bus board firmware read from appio.bin; the version is four 32-bit fields at offsets 16 to
    /// 28 after the substitution layer.
    /// </summary>
    class SdCardBusBoards : SdCardContent
    {
        /// <summary>
        /// ReadInfo joins this name with the SD root; it is a public static field, so changing it
        /// affects every instance.
        /// </summary>
        public static string file_fw = "appio.bin";

        /// <summary>
        /// Set only by a successful header read or version string parse; Version and VersionStr
        /// check it before using the four fields.
        /// </summary>
        private bool version_readed;
        private UInt32 version_major;
        private UInt32 version_minor;
        private UInt32 version_build;
        private UInt32 version_debug;

        public UInt32[] Version
        {
            get
            {
                if (version_readed)
                {
                    // A new array is built on each call, so callers can change it without touching
                    // the fields.
                    return new UInt32[] { version_major, version_minor, version_build, version_debug };
                }
                // Unread gives all zeros, which compares lower than any read version.
                return new UInt32[4];
            }
        }
        public override string VersionStr
        {
            get
            {
                if (version_readed)
                {
                    // The debug part is hidden when zero, so the text form can have three parts.
                    if (version_debug == 0)
                    {
                        // For example, 2.5.10 with debug 0 gives "2.5.10".
                        return String.Format("{0}.{1}.{2}", version_major, version_minor, version_build);
                    }
                    return String.Format("{0}.{1}.{2} - debug {3}", version_major, version_minor, version_build, version_debug);
                }
                return "";
            }
        }
        public override string VersionLongStr
        {
            get
            {
                return VersionStr;
            }
        }
        public override string[] LanguageList
        {
            get
            {
                return null;
            }
        }

        public SdCardBusBoards(string sd_root)
            : base(SdCardContent.sd_content_canbusfw, sd_root)
        {
        }
        public SdCardBusBoards(string sd_root, string version_str)
            : base(SdCardContent.sd_content_canbusfw, sd_root)
        {
            // Empty parts are dropped, so "1..2.3" splits into three parts and parses as 1.2.3;
            // parts after the fourth are ignored.
            string[] ver_str = version_str.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            // The debug part may be missing, as in VersionStr when it is zero.
            if (ver_str.Length >= 3
                && UInt32.TryParse(ver_str[0], out version_major)
                && UInt32.TryParse(ver_str[1], out version_minor)
                && UInt32.TryParse(ver_str[2], out version_build)
                && (ver_str.Length == 3 || UInt32.TryParse(ver_str[3], out version_debug)))
            {
                // For example, "4.2.17" sets 4, 2 and 17 and leaves debug at 0, while "4.2" stays
                // unread and compares as all zeros.
                version_readed = true;
            }
        }

        public override bool Read()
        {
            // Clearing the flag first makes a missing file or a bad header return false; any older
            // field values stay stored but are hidden.
            this.version_readed = false;
            ReadInfo(this.SdRoot);
            return version_readed;
        }
        public override int CompareVersion(string other_str)
        {
            return CompareVersion(new SdCardBusBoards(SdRoot, other_str));
        }
        public override int CompareVersion(SdCardContent other)
        {
            SdCardBusBoards other_bus = other as SdCardBusBoards;
            // Throws a null reference if other is not an SdCardBusBoards.
            if (this.Version[0] < other_bus.Version[0]) return -1;
            if (this.Version[0] > other_bus.Version[0]) return 1;
            if (this.Version[1] < other_bus.Version[1]) return -1;
            if (this.Version[1] > other_bus.Version[1]) return 1;
            if (this.Version[2] < other_bus.Version[2]) return -1;
            if (this.Version[2] > other_bus.Version[2]) return 1;
            if (this.Version[3] < other_bus.Version[3]) return -1;
            if (this.Version[3] > other_bus.Version[3]) return 1;
            return 0;
        }

        private void ReadInfo(string sd_root_path)
        {
            string path = Path.Combine(sd_root_path, file_fw);
            if (File.Exists(path))
            {
                FileStream file = null;
                try
                {
                    file = new FileStream(path, FileMode.Open, FileAccess.Read);
                    // Header is read as 52 bytes although only the first 32 are used.
                    byte[] buffer = new byte[52];
                    // A short file can return fewer than 52 bytes; only those bytes are decoded,
                    // and the rest of the buffer stays zero.
                    int readed = file.Read(buffer, 0, 52);
                    SdCardCrypt.UnCrypt(ref buffer, readed);
                    // Two header signatures are accepted as valid bus board firmware.
                    if (Utilities.Read32(buffer, 0) == 441957906u || Utilities.Read32(buffer, 0) == 441957940u)
                    {
                        // Each field is one 32-bit value, read in the byte order used by
                        // Utilities.Read32.
                        version_major = Utilities.Read32(buffer, 16);
                        version_minor = Utilities.Read32(buffer, 20);
                        version_build = Utilities.Read32(buffer, 24);
                        version_debug = Utilities.Read32(buffer, 28);
                        // Reached only after a signature match, so any other header leaves Read
                        // returning false.
                        version_readed = true;
                    }
                }
                catch (Exception) { }
                finally
                {
                    // Closing in finally releases the handle whether the check passed, failed or
                    // an exception was swallowed.
                    if (file != null) file.Close();
                }
            }
        }
    }
}
