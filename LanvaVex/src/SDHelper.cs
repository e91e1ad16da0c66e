/*
 * Answers version, language and write queries about the SD card through the SdCardManager given to
 * the constructor. GetSDManagerKey is the shared step that turns a Config.UpdateType into a
 * content key. CompareVersion reads Content by that key directly, while GetVersion first checks
 * HasVersion and otherwise returns the supplied default. WriteCC calls the static WriteKupd with
 * the path it is passed, not through the held manager.
 */
using System;
using System.Windows.Forms;
using BralaNix;
using LanvaVex;

namespace LanvaVex
{
    public class SDHelper
    {
        private readonly SdCardManager _SDcardManager;

        public SDHelper(SdCardManager sdCardManager)
        {
            _SDcardManager = sdCardManager;
        }

        public int CompareVersion(Config.UpdateType updateType, string nextVersion)
        {
           // There is no HasVersion check here, so callers should confirm the key is in Content
           // first.
           return _SDcardManager.Content[GetSDManagerKey(updateType)].CompareVersion(nextVersion);
        }

        public bool HasVersion(Config.UpdateType updateType)
        {
            return _SDcardManager.Content.ContainsKey(GetSDManagerKey(updateType));
        }

        public string GetVersion(Config.UpdateType updateType, string defaultValue)
        {
            if(HasVersion(updateType))
            {
                return _SDcardManager.Content[GetSDManagerKey(updateType)].VersionStr;
            }
            return defaultValue;
        }

        public bool IsAcirga(Config.UpdateType updateType)
        {
            // Only FWACIRGA counts, and the card manager is not consulted.
            return (updateType == Config.UpdateType.FWACIRGA);
        }

        public bool WriteCC(Config.UpdateType updateType, string sdPath, string cc)
        {
            return SdCardManager.WriteKupd(sdPath, GetSDManagerKey(updateType), cc);
        }

        public string GetSDLanguage()
        {
            // Without Ksys the result is an empty string, with no English fallback added.
            if(_SDcardManager.Ksys == null)
            {
                return "";
            }

            string lang = _SDcardManager.Ksys.language;
            // The check lowercases the value and looks for "en" anywhere in it. For example, "fr"
            // becomes "fr;en", "" becomes "en", and "EN" stays "EN".
            if(!lang.ToLower().Contains("en"))
            {
                if(lang == "")
                {
                    lang = "en";
                }
                else
                {
                    lang = lang + ";en";
                }
            }

            return lang;
        }

        public bool IsRefrIdUpdateSupported()
        {
            return _SDcardManager.RefrIdentifierUpdateSupported;
        }

        private String GetSDManagerKey(Config.UpdateType updateType)
        {
            switch(updateType)
            {
                // NONE and any value not listed map to an empty string, and each other listed type
                // maps to its own SdCardContent key.
                case Config.UpdateType.NONE:
                    return "";
                case Config.UpdateType.DBACE:
                    return SdCardContent.sd_content_dbace;
                case Config.UpdateType.DBAUTODIA:
                    return SdCardContent.sd_content_dia_car;
                case Config.UpdateType.FW:
                    return SdCardContent.sd_content_fw;
                case Config.UpdateType.FWACIRGA:
                    return SdCardContent.sd_content_acirga;
                case Config.UpdateType.FWEFLUID:
                    return SdCardContent.sd_content_fw744;
                case Config.UpdateType.LANGEFLUID:
                    return SdCardContent.sd_content_fw744Langs;
                default:
                    return "";
            }
        }
    }
}
