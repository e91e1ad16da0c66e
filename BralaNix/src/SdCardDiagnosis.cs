/*
 * Reads the diagnosis database version for one environment, CAR, TRUCK or AGRI, and lists the
 * languages available for it. Read clears state and calls ReadInfo. ReadInfo decodes the first 32
 * bytes of dbdia.hex with SdCardCrypt.UnCrypt and then UnCryptDbDia, checks the db_dia signature
 * and the environment code, and takes the version, patch and date. Only after that does
 * GetLanguageList scan the dlstr_??.res files in the same folder, decoded the same way. The second
 * constructor builds an instance from version text, which CompareVersion(string) uses to compare
 * against a string for the same environment and SD root.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;

namespace BralaNix
{
    /// <summary>
    /// Diagnosis data for one environment, read from DIA\&lt;environment&gt;\dbdia.hex plus its
    /// per-language resource files.
    /// </summary>
    class SdCardDiagnosis : SdCardContent
    {
        /// <summary>
        /// {0} is filled with the environment name, giving for example "DIA/CAR/dbdia.hex", which
        /// is then joined with the SD root.
        /// </summary>
        public static string file_dbdia = "DIA/{0}/dbdia.hex";
        /// <summary>
        /// Folder that GetLanguageList searches for dlstr_??.res files, filled in the same way.
        /// </summary>
        public static string file_dlstr_dir = "DIA/{0}";

        /// <summary>
        /// These values are the codes compared with buffer[12]; AGRI is 7, so the codes are not
        /// consecutive.
        /// </summary>
        public enum EnvironmentNumber : int
        {
            CAR = 1,
            TRUCK = 2,
            AGRI = 7,
        }
        /// <summary>
        /// Order matters: CreateContent picks environments by index 0, 1 and 2.
        /// </summary>
        public static string[] dia_env = { "CAR", "TRUCK", "AGRI" };
        /// <summary>
        /// Supplies the content id passed to the base constructor; an unknown name makes the lookup
        /// throw.
        /// </summary>
        static Dictionary<string, string> dia_env_content = new Dictionary<string, string>() 
        {
            { dia_env[0], SdCardContent.sd_content_dia_car },
            { dia_env[1], SdCardContent.sd_content_dia_truck },
            { dia_env[2], SdCardContent.sd_content_dia_agri }
        };
        /// <summary>
        /// Environment code expected at byte 12 of the dbdia.hex header, from
        /// EnvironmentNumber.
        /// </summary>
        static Dictionary<string, int> dia_env_number = new Dictionary<string, int>()
        {
            { dia_env[0], (int)EnvironmentNumber.CAR },
            { dia_env[1], (int)EnvironmentNumber.TRUCK },
            { dia_env[2], (int)EnvironmentNumber.AGRI }
        };

        /// <summary>
        /// Set by a valid dbdia.hex header or by a version string whose first three parts are
        /// numeric.
        /// </summary>
        private bool version_readed;
        /// <summary>
        /// Packed decimal version, taken from the 16-bit value at header offset 8, for example 314.
        /// </summary>
        private UInt32 version_dia = 0;
        private UInt32 version_patch = 0;
        private string environment = "";
        /// <summary>
        /// Stays empty for instances built from a version string, so their VersionLongStr shows an
        /// empty date.
        /// </summary>
        private string version_date = "";
        /// <summary>
        /// Filled by GetLanguageList and cleared at the start of each Read.
        /// </summary>
        private List<string> languages = new List<string>();

        /// <summary>
        /// version_dia packs three digits, e.g. 314 becomes 3.1.4 with the patch as fourth part;
        /// parts above 9 in the last two places do not round-trip.
        /// </summary>
        public UInt32[] Version
        {
            get
            {
                UInt32[] v = new UInt32[4];
                if (version_readed)
                {
                    // Traced for 314: v0 = 3, then v1 = 31 - 30 = 1, and v2 = 314 % 10 = 4.
                    v[0] = version_dia / 100;
                    v[1] = version_dia / 10 - v[0] * 10;
                    v[2] = version_dia % 10;
                    v[3] = version_patch;
                }
                return v;
            }
        }
        public override string VersionStr
        {
            get
            {
                return version_readed ? String.Format("{0}.{1}.{2}.{3}", Version[0],Version[1],Version[2],Version[3]) : "";
            }
        }
        public override string VersionLongStr {
            get
            {
                // The date is the text built in ReadInfo, placed on a second line after a newline.
                return version_readed ? String.Format("Version: {0}.{1}.{2}.{3}\nDate: {4}", Version[0],Version[1],Version[2],Version[3],version_date) : "";
            }
        }
        public string Environment
        {
            get
            {
                return environment;
            }
        }
        public override string[] LanguageList
        {
            get
            {
                // Returns a new array, so callers cannot change the stored list.
                return languages.ToArray();
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an environment not in dia_env.
        /// </summary>
        public SdCardDiagnosis(string environment, string sd_root)
            : base(dia_env_content[environment], sd_root)
        {
            // The environment also selects the file path and the header code that ReadInfo
            // expects.
            this.environment = environment;
        }
        public SdCardDiagnosis(string environment, string sd_root, string version_str)
            : base(dia_env_content[environment], sd_root)
        {
            this.environment = environment;
            string[] ver_str = version_str.Split(new char[] { '.', ' ' },StringSplitOptions.RemoveEmptyEntries);
            if (ver_str.Length >= 3)
            {
                UInt32 v0, v1, v2;
                if (UInt32.TryParse(ver_str[0], out v0) && UInt32.TryParse(ver_str[1], out v1) && UInt32.TryParse(ver_str[2], out v2))
                {
                    // Inverse of the Version split: 3.1.4 gives 314.
                    version_dia = v0 * 100 + v1 * 10 + v2;
                    // The patch is reset first, so text with only three parts gives patch 0.
                    version_patch = 0;
                    version_readed = true;
                }
                if (ver_str.Length >= 4)
                {
                    // A patch is parsed even when the first three parts failed, but version_readed
                    // stays false in that case.
                    UInt32.TryParse(ver_str[3], out version_patch);
                }
            }
        }

        public override bool Read()
        {
            this.version_readed = false;
            // GetLanguageList only appends, so without this every further Read would duplicate the
            // entries.
            this.languages.Clear();
            ReadInfo(this.SdRoot);
            return version_readed;
        }
        public override int CompareVersion(string other_ver)
        {
            // Uses this instance's environment, so the string is always compared within the same
            // environment; unparsable text compares as 0.0.0.0.
            return CompareVersion(new SdCardDiagnosis(environment ,SdRoot, other_ver));
        }
        public override int CompareVersion(SdCardContent other)
        {
            SdCardDiagnosis sd_dia = other as SdCardDiagnosis;
            // Different environments always compare as greater, so they never count as equal or
            // older.
            if (this.Environment == sd_dia.Environment)
            {
                if (this.Version[0] < sd_dia.Version[0]) return -1;
                if (this.Version[0] > sd_dia.Version[0]) return 1;
                if (this.Version[1] < sd_dia.Version[1]) return -1;
                if (this.Version[1] > sd_dia.Version[1]) return 1;
                if (this.Version[2] < sd_dia.Version[2]) return -1;
                if (this.Version[2] > sd_dia.Version[2]) return 1;
                if (this.Version[3] < sd_dia.Version[3]) return -1;
                if (this.Version[3] > sd_dia.Version[3]) return 1;
                return 0;
            }
            return 1;
        }

        private void GetLanguageList(string sd_root_path)
        {
            // Only resource files whose major version matches the database are listed; each entry
            // is the two-letter code from offset 10 plus the full version with that file's own
            // patch.
            string[] files = Directory.GetFiles(Path.Combine(sd_root_path, string.Format(file_dlstr_dir, Environment)) , "dlstr_??.res", SearchOption.TopDirectoryOnly);
            // Each file is opened and closed on its own; a file that throws is skipped by the
            // empty catch and the rest are still listed.
            foreach (string filename in files)
            {
                FileStream file = null;
                try
                {
                    file = new FileStream(filename, FileMode.Open, FileAccess.Read);
                    byte[] buffer = new byte[32];
                    int readed = file.Read(buffer, 0, 32);
                    SdCardCrypt.UnCrypt(ref buffer, readed);
                    // The substitution layer is undone first and the XOR stream second, the same
                    // order used for dbdia.hex.
                    SdCardCrypt.UnCryptDbDia(ref buffer, readed);

                    if (Utilities.Read32(buffer, 0) == FileHeaderSign.header_sign["dl_res"])
                    {
                        UInt16 version = Utilities.Read16(buffer, 8);
                        UInt16 patch = Utilities.Read16(buffer, 14);
                        // The 16-bit resource version is compared with the packed value, so 314 in
                        // the file matches database 3.1.4.
                        if (version_dia == version)
                        {
                            languages.Add(Utilities.ReadStr(buffer, 10, 2) + string.Format(" {0}.{1}.{2}.{3}", Version[0], Version[1], Version[2], patch));
                        }
                    }
                }
                catch (Exception) { }
                finally
                {
                    if (file != null) file.Close();
                }
            }

        }
        private void ReadInfo(string sd_root_path)
        {
            // The environment name picks the subfolder, for example DIA/TRUCK/dbdia.hex.
            string path = Path.Combine(sd_root_path, string.Format(file_dbdia, Environment));
            if (File.Exists(path))
            {
                FileStream file = null;
                try
                {
                    file = new FileStream(path, FileMode.Open, FileAccess.Read);
                    byte[] buffer = new byte[32];
                    // A file shorter than 32 bytes leaves the tail of the buffer zero and not
                    // decoded.
                    int readed = file.Read(buffer, 0, 32);
                    SdCardCrypt.UnCrypt(ref buffer, readed);
                    SdCardCrypt.UnCryptDbDia(ref buffer, readed);

                    // The signature and the environment code at byte 12 must both match, so a
                    // database built for another environment is rejected.
                    if (   (Utilities.Read32(buffer, 0) == FileHeaderSign.header_sign["db_dia"])
                        && (buffer[12] == dia_env_number[Environment]))
                    {
                        version_dia = Utilities.Read16(buffer, 8);
                        version_patch = Utilities.Read16(buffer, 10);
                        // The date is built from text pieces of 2, 2 and 4 characters at offsets
                        // 24, 26 and 28, joined with slashes.
                        version_date = Utilities.ReadStr(buffer, 24, 2) + "/" + Utilities.ReadStr(buffer, 26, 2) + "/" + Utilities.ReadStr(buffer, 28, 4);
                        version_readed = true;
                    }
                }
                catch (Exception) { }
                finally
                {
                    // Closing in finally releases the handle before any language files are opened.
                    if (file != null) file.Close();
                }

                if (version_readed)
                {
                    // Runs only after a valid header, because the language filter depends on
                    // version_dia.
                    GetLanguageList(sd_root_path);
                }
            }
        }
    }
}
