/*
 * Supplies localized UI strings from an embedded resource set and picks the culture to read them
 * in. Init must run first, because it creates s_resmgr, which GetSupportedLangs and GetLangString
 * use, and then applies the saved setting. SetLang turns a setting value into s_ci, falling back
 * to en-GB when nothing matches. ChangeLanguage saves the choice to settings before applying it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Globalization;


namespace LanvaVex
{
    internal static class Lang
    {
        private static ResourceManager s_resmgr;
        /// <summary>
        /// Culture passed to every GetString lookup; stays null until SetLang runs.
        /// </summary>
        private static CultureInfo s_ci;

        public static void ChangeLanguage(string langselected)
        {
            LanvaVex.Properties.Settings.Default.Lang = langselected;
            LanvaVex.Properties.Settings.Default.Save();
            SetLang(langselected);
        }
        public static List<string> GetSupportedLangs()
        {
            // Get list of supported languages
            CultureInfo[] cisPossible = CultureInfo.GetCultures(CultureTypes.AllCultures);
            List<string> SupportedLanguages = new List<string>();

            foreach (CultureInfo ciPossible in cisPossible)
            {
                try
                {
                    // tryParents is false, so a culture is listed only when it has its own
                    // resource set rather than inheriting one; cultures that throw are skipped.
                    if (s_resmgr.GetResourceSet(ciPossible, true, false) != null)
                    {
                        SupportedLanguages.Add(ciPossible.Name);
                    }

                }
                catch
                {
                    // do nothing
                }
            }

            return SupportedLanguages;
        }


        public static void Init()
        {

            string SavedLang = LanvaVex.Properties.Settings.Default.Lang;

            // Initialize Language Resource Manager
            s_resmgr = new System.Resources.ResourceManager(
                        "LanvaVex.LAngRes.LanvaVex",
                         System.Reflection.Assembly.GetExecutingAssembly());

            SetLang(SavedLang);

        }

        public static void SetLang(string SavedLang)
        {
            List<string> LangSupd = GetSupportedLangs();

            // Check current language in settings
            if (SavedLang.Trim() == "Default")
            {

                //Check language support
                bool blLangSupported = false;
                CultureInfo ci = CultureInfo.CurrentCulture;

                // The loop never breaks, so the last match wins: with system fr-CA and a list
                // holding fr-FR then fr-BE, fr-BE is chosen.
                foreach (string LangSupp in LangSupd)
                {
                    if (Lang.GetTwoLettersLangCode(LangSupp) == Lang.GetTwoLettersLangCode(ci.Name))
                    {

                        s_ci = new CultureInfo(LangSupp);
                        blLangSupported = true;
                    }
                }

                if (!blLangSupported) s_ci = new CultureInfo("en-GB");

            }
            else
            {
                bool blLangSupported = false;
                foreach (string LangSupp in LangSupd)
                {
                    // An explicit setting must equal a supported culture name exactly.
                    if (SavedLang == LangSupp)
                    {
                        s_ci = new CultureInfo(LangSupp);
                        blLangSupported = true;
                    }
                }

                if (!blLangSupported) s_ci = new CultureInfo("en-GB");

            }
        }

        public static string GetLangString(string ResID)
        {
            string sText = "";
            try
            {
                // Any exception, such as calling this before Init, yields an empty string.
                sText = s_resmgr.GetString(ResID, s_ci);
            }
            catch
            {
                sText = "";
            }

            return sText;
        }

        private static string GetTwoLettersLangCode(string LangCode)
        {
            CultureInfo ci = null;

            try
            {
                // Names that are not valid cultures fall back to en-GB and so report "en".
                ci = new CultureInfo(LangCode);
            }
            catch
            {
                ci = new CultureInfo("en-GB");
            }

            return ci.TwoLetterISOLanguageName;
        }


    }
}
