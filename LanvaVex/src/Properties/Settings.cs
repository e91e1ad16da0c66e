/*
 * Program settings: one per-user value saved between runs and four read-only values from the
 * application configuration.
 */
using System.Configuration;

namespace LanvaVex.Properties
{
    /// <summary>
    /// Lang is the user's choice, saved by Lang.ChangeLanguage; the servers come from app.config.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so property access is thread-safe. This matters
        /// because the update worker reads the server settings.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// User scope makes this the only writable setting. "Default" matches the first entry of
        /// the language list in MainForm.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Default")]
        public string Lang
        {
            get { return (string)this["Lang"]; }
            set { this["Lang"] = value; }
        }

        /// <summary>
        /// Read when WSUpdateInstruments is constructed, so each client keeps the address it
        /// started with.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:8734/WSUpdateInstruments.asmx")]
        public string WSUpdateInstrumentsUrl
        {
            get { return (string)this["WSUpdateInstrumentsUrl"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("127.0.0.1:2121")]
        public string FtpServer
        {
            get { return (string)this["FtpServer"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("lanvavex")]
        public string FtpUser
        {
            get { return (string)this["FtpUser"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("FTP_PASSWORD_PLACEHOLDER")]
        public string FtpPassword
        {
            get { return (string)this["FtpPassword"]; }
        }
    }
}
