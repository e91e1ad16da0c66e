using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BralaNix
{
    /// <summary>
    /// Reads every content type of an SD card, its language settings (ksys.ini) and writes unlock
    /// codes to it.
    /// </summary>
    public class SdCardManager
    {
        public enum PRODUCT_TYPE
        {
            KONFORT_700,
            KONFORT_744
        }

        public static string file_ksys = "ksys.ini";
        public static string file_kupd = "kupd_{0}.bin";

        static string[] content_types = {
            SdCardContent.sd_content_fw, SdCardContent.sd_content_fw744, SdCardContent.sd_content_fw744Langs,
            SdCardContent.sd_content_dbace, SdCardContent.sd_content_dia_car, SdCardContent.sd_content_dia_truck,
            SdCardContent.sd_content_dia_agri, SdCardContent.sd_content_acirga, SdCardContent.sd_content_canbusfw };

        /// <summary>
        /// The card's system settings; only the language line is read.
        /// </summary>
        public class KsysInfo
        {
            public string language = "";
        }

        public Dictionary<string, SdCardContent> Content = new Dictionary<string, SdCardContent>();
        public KsysInfo Ksys;

        public SdCardManager(string sd_root)
        {
            foreach (string type in content_types)
            {
                SdCardContent content = SdCardContent.CreateContent(type, sd_root);
                if (content.Read())
                {
                    Content[type] = content;
                }
            }

            string ksys_path = Path.Combine(sd_root, file_ksys);
            if (File.Exists(ksys_path))
            {
                Ksys = new KsysInfo();
                foreach (string line in File.ReadAllLines(ksys_path))
                {
                    string[] pair = line.Split(new char[] { '=' }, 2);
                    if (pair.Length == 2 && pair[0].Trim() == "language")
                    {
                        Ksys.language = pair[1].Trim();
                    }
                }
            }
        }

        public bool RefrIdentifierUpdateSupported
        {
            get
            {
                return Content.ContainsKey(SdCardContent.sd_content_acirga);
            }
        }

        /// <summary>
        /// Writes the unlock code of a content type, encoded, as kupd_&lt;type&gt;.bin in the card root.
        /// </summary>
        /// <returns>false when the card folder does not exist.</returns>
        public static bool WriteKupd(string sd_path, string content_type, string code)
        {
            if (!Directory.Exists(sd_path))
            {
                return false;
            }
            byte[] buffer = Encoding.ASCII.GetBytes(code);
            SdCardCrypt.Crypt(ref buffer, buffer.Length);
            File.WriteAllBytes(Path.Combine(sd_path, string.Format(file_kupd, content_type)), buffer);
            return true;
        }
    }
}
