/*
 * Lists the update types the program offers, each paired with the code string the web service uses
 * for it, behind one shared instance.
 */
using System.Collections.Generic;

namespace LanvaVex.Config
{
    public enum UpdateType
    {
        NONE,
        DBACE,
        DBAUTODIA,
        FW,
        FWACIRGA,
        FWEFLUID,
        LANGEFLUID
    }

    /// <summary>
    /// The updates this program offers and the web service codes (colours) that name them.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// NONE has no entry, so it is never offered and GetColorStr(NONE) throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<UpdateType, string> _Colors = new Dictionary<UpdateType, string>()
        {
            { UpdateType.DBACE, "301" },
            { UpdateType.DBAUTODIA, "302" },
            { UpdateType.FW, "303" },
            { UpdateType.FWACIRGA, "304" },
            { UpdateType.FWEFLUID, "305" },
            { UpdateType.LANGEFLUID, "306" }
        };

        /// <summary>
        /// Returns a new list on each call, so callers can change it without touching the map.
        /// </summary>
        public List<UpdateType> GetSupportedUpdates()
        {
            return new List<UpdateType>(_Colors.Keys);
        }

        public string GetColorStr(UpdateType updateType)
        {
            return _Colors[updateType];
        }

        public string GetColorListStr()
        {
            // Puts all codes in one string, e.g. "301;302;303;304;305;306".
            return string.Join(";", _Colors.Values);
        }

        public string GetActivationColor()
        {
            return "310";
        }

        public string GetJalvefenLogoCode()
        {
            return "1";
        }
    }

    public static class ConfigurationFactory
    {
        /// <summary>
        /// Created once when the class is first used, and every caller shares it.
        /// </summary>
        private static readonly Configuration s_Instance = new Configuration();

        public static Configuration GetInstance()
        {
            return s_Instance;
        }
    }
}
