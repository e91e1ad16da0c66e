/*
 * Defines the common base for every kind of SD card content. Each subclass reads its own version
 * from the card root with Read, then exposes it as strings and compares it with other contents or
 * with plain version strings. A content carries a type tag and the card root path, both fixed at
 * construction. CreateContent maps a type tag to the matching subclass, and CompareTo routes
 * through CompareVersion so contents can be sorted by version. SdCardDatabaseAc, for one, reports
 * nothing until Read succeeds or it is built from a parsable version string.
 */
using System;

namespace BralaNix
{
    /// <summary>
    /// Abstracts all type of SD Card FW, Database, Diagnostic etc..
    /// </summary>
    public abstract class SdCardContent: IComparable<SdCardContent>
    {
        #region ContentTypeConsts
        /// <summary>
        /// Type tags that CreateContent matches by value and that each subclass stores as
        /// ContentType; they are public static and not readonly, so assigning one changes which tag
        /// the factory accepts.
        /// </summary>
        public static string sd_content_fw = "FW";
        public static string sd_content_fw744 = "FW744";
        public static string sd_content_fw744Langs = "FW744_LANGS";
        public static string sd_content_dbace = "DBACE";
        public static string sd_content_dia_car = "DIA_CAR";
        public static string sd_content_dia_truck = "DIA_TRUCK";
        public static string sd_content_dia_agri = "DIA_AGRI";
        public static string sd_content_acirga = "ACIRGA";
        public static string sd_content_canbusfw = "CANBUSFW";
        #endregion


        string content_type;
        string sd_root_path;

        /// <summary>
        /// Read the SD content current version.
        /// </summary>
        /// <returns>true if success. Get informations with special class properties or methods.</returns>
        public abstract bool Read();

        /// <summary>
        /// Compares self version with another SD content one.
        /// </summary>
        /// <param name="other">SD content to compare</param>
        /// <returns>
        /// -1 if this content is less than other
        /// 0 if this content is the same as other
        /// +1 if this content is greater than other
        /// </returns>
        public abstract int CompareVersion(SdCardContent other);
        /// <summary>
        /// Compares against a bare version string; each subclass decides how to parse it.
        /// </summary>
        public abstract int CompareVersion(string ver);
        public abstract string VersionStr { get; }
        public abstract string VersionLongStr { get; }
        public abstract string[] LanguageList { get; }

        /// <summary>
        /// Defaults to false, and the setter discards any value unless a subclass overrides both
        /// accessors.
        /// </summary>
        public virtual bool ForceFwUpdateFlag
        {
            get
            {
                return false;
            }
            set { }
        }
        /// <summary>
        /// Contents with no product or language version keep these empty-string defaults.
        /// </summary>
        public virtual string ProductType
        {
            get
            {
                return "";
            }
        }
        public virtual string VersionLanguage
        {
            get
            {
                return "";
            }
        }

        public SdCardContent(string type, string sd_root)
        {
            content_type = type;
            sd_root_path = sd_root;
        }

        public string ContentType
        {
            get
            {
                return content_type;
            }
        }
        public string SdRoot
        {
            get
            {
                return sd_root_path;
            }
        }


        /// <summary>
        /// Picks the subclass by string equality on the tag. FW and FW744 both build SdCardFirmware
        /// and differ only in product type, FW744_LANGS builds the language wrapper, and the three
        /// DIA tags pick entries 0, 1 and 2 of SdCardDiagnosis.dia_env. An unknown or null tag
        /// falls through to null, so callers must check the result.
        /// </summary>
        public static SdCardContent CreateContent(string type, string sd_path)
        {
            if (type == SdCardContent.sd_content_fw)
            {
                return new SdCardFirmware(sd_path, SdCardManager.PRODUCT_TYPE.KONFORT_700);
            }
            else if (type == SdCardContent.sd_content_fw744)
            {
                return new SdCardFirmware(sd_path, SdCardManager.PRODUCT_TYPE.KONFORT_744);
            }
            else if (type == SdCardContent.sd_content_fw744Langs)
            {
                return new SdCardFirmwareLangs(sd_path, SdCardManager.PRODUCT_TYPE.KONFORT_744);
            }
            else if (type == SdCardContent.sd_content_dbace)
            {
                return new SdCardDatabaseAc(sd_path);
            }
            else if (type == SdCardContent.sd_content_dia_car)
            {
                return new SdCardDiagnosis(SdCardDiagnosis.dia_env[0], sd_path);
            }
            else if (type == SdCardContent.sd_content_dia_truck)
            {
                return new SdCardDiagnosis(SdCardDiagnosis.dia_env[1], sd_path);
            }
            else if (type == SdCardContent.sd_content_dia_agri)
            {
                return new SdCardDiagnosis(SdCardDiagnosis.dia_env[2], sd_path);
            }
            else if (type == SdCardContent.sd_content_acirga)
            {
                return new SdCardRefrIdentifier(sd_path);
            }
            else if (type == SdCardContent.sd_content_canbusfw)
            {
                return new SdCardBusBoards(sd_path);
            }
            return null;
        }

        /// <summary>
        /// Sorting a list of contents orders them through CompareVersion, which in SdCardDatabaseAc
        /// requires the other item to be of the same type.
        /// </summary>
        public int CompareTo(SdCardContent other)
        {
            return CompareVersion(other);
        }
    }
}
