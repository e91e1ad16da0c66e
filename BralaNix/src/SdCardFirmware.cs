/*
 * Reads the instrument firmware version from an SD card and compares it with another version. The
 * product type picks both the file name and the header signature key. Read decodes the first 32
 * bytes of the file and, when the signature matches, takes major, minor, build and language from
 * fixed offsets. A version can also be built from a dotted string, which is how
 * CompareVersion(string) makes a second object to compare field by field.
 */
using System;
using System.IO;

namespace BralaNix
{
    /// <summary>
    /// Instrument firmware read from fw.bin (KONFORT_700) or fw744.bin (KONFORT_744); the header
    /// holds major, minor and build at 4, 6 and 8 and the language version at 12.
    /// </summary>
    class SdCardFirmware : SdCardContent
    {
        public static string file_fw = "fw.bin";
        public static string file_fw744 = "fw744.bin";

        /// <summary>
        /// Chooses fw744.bin with the "fw744" signature for KONFORT_744, and fw.bin with "fw" for
        /// any other value.
        /// </summary>
        private SdCardManager.PRODUCT_TYPE product_type;
        /// <summary>
        /// Gates every version getter. The numeric fields can keep older values after a failed
        /// read, so only this flag says they are valid.
        /// </summary>
        private bool version_readed;
        private UInt32 version_major;
        private UInt32 version_minor;
        private UInt32 version_build;
        private UInt32 version_language;

        /// <summary>
        /// Returns a fresh array on each call. Before a successful read or parse it is all zeros,
        /// so an unread file compares as 0.0.0.
        /// </summary>
        public UInt32[] Version
        {
            get
            {
                if (version_readed)
                {
                    return new UInt32[] { version_major, version_minor, version_build };
                }
                return new UInt32[3];
            }
        }
        public override string VersionStr
        {
            get
            {
                return version_readed ? String.Format("{0}.{1}.{2}", version_major, version_minor, version_build) : "";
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
        /// The 32-bit value from header offset 12, written in decimal; empty while nothing has been
        /// read.
        /// </summary>
        public override string VersionLanguage
        {
            get
            {
                return version_readed ? version_language.ToString() : "";
            }
        }
        public override string[] LanguageList
        {
            get
            {
                return null;
            }
        }

        public SdCardFirmware(string sd_root, SdCardManager.PRODUCT_TYPE product_type)
            : base((product_type == SdCardManager.PRODUCT_TYPE.KONFORT_744) ? SdCardContent.sd_content_fw744 : SdCardContent.sd_content_fw, sd_root)
        {
            this.product_type = product_type;
        }
        public SdCardFirmware(string sd_root, SdCardManager.PRODUCT_TYPE product_type, string version_str)
            : this(sd_root, product_type)
        {
            // RemoveEmptyEntries drops empty parts, so "1..2.3" reads as 1.2.3, and parts after
            // the third are ignored. If any of the three fails to parse, the flag stays false and
            // Version reports zeros.
            string[] ver_str = version_str.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (ver_str.Length >= 3
                && UInt32.TryParse(ver_str[0], out version_major)
                && UInt32.TryParse(ver_str[1], out version_minor)
                && UInt32.TryParse(ver_str[2], out version_build))
            {
                version_readed = true;
            }
        }

        public override bool Read()
        {
            // Cleared first so that a re-read of a missing or foreign file reports false instead
            // of the previous result.
            this.version_readed = false;
            ReadInfo(this.SdRoot);
            return version_readed;
        }
        public override int CompareVersion(string other_str)
        {
            return CompareVersion(new SdCardFirmware(SdRoot, product_type, other_str));
        }
        public override int CompareVersion(SdCardContent other)
        {
            SdCardFirmware other_fw = other as SdCardFirmware;
            // Compares major, then minor, then build, and the first unequal field decides.
            // Example: 2.10.3 against 2.9.15 stops at minor, 10 > 9, and returns 1.
            for (int i = 0; i < 3; i++)
            {
                if (this.Version[i] < other_fw.Version[i]) return -1;
                if (this.Version[i] > other_fw.Version[i]) return 1;
            }
            return 0;
        }

        private void ReadInfo(string sd_root_path)
        {
            bool is744 = product_type == SdCardManager.PRODUCT_TYPE.KONFORT_744;
            string path = Path.Combine(sd_root_path, is744 ? file_fw744 : file_fw);
            if (File.Exists(path))
            {
                FileStream file = null;
                // Any exception while opening or reading is caught with the flag still false. The
                // finally block closes the stream whichever way the block ends.
                try
                {
                    file = new FileStream(path, FileMode.Open, FileAccess.Read);
                    byte[] buffer = new byte[32];
                    // A short file leaves the rest of the 32-byte buffer zero, and only the count
                    // actually read is passed to UnCrypt.
                    int readed = file.Read(buffer, 0, 32);
                    SdCardCrypt.UnCrypt(ref buffer, readed);
                    if (Utilities.Read32(buffer, 0) == FileHeaderSign.header_sign[is744 ? "fw744" : "fw"])
                    {
                        // Read16 values land in 32-bit fields, so major, minor and build range
                        // from 0 to 65535.
                        version_major = Utilities.Read16(buffer, 4);
                        version_minor = Utilities.Read16(buffer, 6);
                        version_build = Utilities.Read16(buffer, 8);
                        version_language = Utilities.Read32(buffer, 12);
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
