/*
 * Reads the major and minor version of the refrigerant identifier firmware file irga.bin from an
 * SD card, and compares two such versions. Read decodes the first 32 bytes and accepts them only
 * when the word at offset 0 equals the "acirga" signature. A dotted string can build a second
 * object, so CompareVersion(string) compares like with like.
 */
using System;
using System.IO;

namespace BralaNix
{
    /// <summary>
    /// Refrigerant identifier firmware read from irga.bin; major and minor at 4 and 6.
    /// </summary>
    class SdCardRefrIdentifier : SdCardContent
    {
        public static string file_irga = "irga.bin";

        /// <summary>
        /// Only this flag makes the version fields valid, and Read clears it before each attempt.
        /// </summary>
        private bool version_readed;
        private UInt32 version_major;
        private UInt32 version_minor;

        /// <summary>
        /// Before a successful read or parse this is { 0, 0 }, so an unread file compares as 0.0.
        /// </summary>
        public UInt32[] Version
        {
            get
            {
                if (version_readed)
                {
                    return new UInt32[] { version_major, version_minor };
                }
                return new UInt32[2];
            }
        }
        public override string VersionStr
        {
            get
            {
                return version_readed ? String.Format("{0}.{1}", version_major, version_minor) : "";
            }
        }
        public override string VersionLongStr
        {
            get
            {
                return VersionStr;
            }
        }
        /// <summary>
        /// null: no language list is kept for this content.
        /// </summary>
        public override string[] LanguageList
        {
            get
            {
                return null;
            }
        }

        public SdCardRefrIdentifier(string sd_root)
            : base(SdCardContent.sd_content_acirga, sd_root)
        {
        }
        public SdCardRefrIdentifier(string sd_root, string version_str)
            : base(SdCardContent.sd_content_acirga, sd_root)
        {
            // Empty parts are dropped and parts past the second are ignored, so "4..7.1" gives
            // 4.7. If either part fails to parse, the flag stays false.
            string[] ver_str = version_str.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (ver_str.Length >= 2
                && UInt32.TryParse(ver_str[0], out version_major)
                && UInt32.TryParse(ver_str[1], out version_minor))
            {
                version_readed = true;
            }
        }

        public override bool Read()
        {
            this.version_readed = false;
            ReadInfo(this.SdRoot);
            return version_readed;
        }
        public override int CompareVersion(string other_str)
        {
            return CompareVersion(new SdCardRefrIdentifier(SdRoot, other_str));
        }
        public override int CompareVersion(SdCardContent other)
        {
            SdCardRefrIdentifier other_irga = other as SdCardRefrIdentifier;
            // Compares numerically, major before minor: 3.2 against 3.10 returns -1 at minor,
            // since 2 < 10.
            if (this.Version[0] < other_irga.Version[0]) return -1;
            if (this.Version[0] > other_irga.Version[0]) return 1;
            if (this.Version[1] < other_irga.Version[1]) return -1;
            if (this.Version[1] > other_irga.Version[1]) return 1;
            return 0;
        }

        private void ReadInfo(string sd_root_path)
        {
            string path = Path.Combine(sd_root_path, file_irga);
            if (File.Exists(path))
            {
                FileStream file = null;
                // Any exception while opening or reading is swallowed with the flag still false.
                // The stream is closed in finally whichever way the block ends.
                try
                {
                    file = new FileStream(path, FileMode.Open, FileAccess.Read);
                    byte[] buffer = new byte[32];
                    // A short file leaves the rest of the 32-byte buffer zero, and only the bytes
                    // actually read are decoded.
                    int readed = file.Read(buffer, 0, 32);
                    SdCardCrypt.UnCrypt(ref buffer, readed);
                    if (Utilities.Read32(buffer, 0) == FileHeaderSign.header_sign["acirga"])
                    {
                        version_major = Utilities.Read16(buffer, 4);
                        version_minor = Utilities.Read16(buffer, 6);
                        version_readed = true;
                    }
                }
                catch (Exception) { }
                finally
                {
                    if (file != null) file.Close();
                }
            }
        }
    }
}
