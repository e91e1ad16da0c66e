/*
 * Talks to the WSUpdateInstruments web service for activation codes, enabling checks and update
 * lookups. Every call follows the same path. XmlManager builds a root request, and a token is made
 * from request, timestamp and password. The service is tried up to three times with growing
 * timeouts, and the reply is split on '¦' into a status field and a payload. Search fills the
 * static s_WSValues table per update type from the reply's XML. GetFtpAddress, GetCC and
 * GetnextVersionLangs read that table later, so they reflect the last Search.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using LanvaVex.Config;

namespace LanvaVex
{
    /// <summary>
    /// Per-type values taken from a reply's software element: file name used as version, download
    /// path, service version and language list. All of them default to empty strings.
    /// </summary>
    public class webserviceResults
    {
        public string m_Ver;
        public string m_ftp;
        public string m_WSVer;
        public string m_Langs;

        public webserviceResults()
        {
            m_Ver = "";
            m_ftp = "";
            m_WSVer = "";
            m_Langs = "";
        }

        public webserviceResults(string Ver, string ftp, string WSVer, string Langs)
        {
            this.m_Ver = Ver;
            this.m_ftp = ftp;
            this.m_WSVer = WSVer;
            this.m_Langs = Langs;
        }
    }

    public static class UpdateSearcher
    {
        /// <summary>
        /// Appended after the request and the timestamp before hashing into the token.
        /// </summary>
        const string PWD = "WS_PASSWORD_PLACEHOLDER";
        const int MAX_RETRY = 3;
        /// <summary>
        /// Milliseconds. Try n, counted from 0, waits (n+1) times this, so 6000, 12000 and then
        /// 18000 ms.
        /// </summary>
        const int BASE_TIMEOUT = 6000; //6 secondi

        /// <summary>
        /// Written by Search through AnalyzeXml. Read by GetFtpAddress, GetCC and
        /// GetnextVersionLangs.
        /// </summary>
        static Dictionary<UpdateType, webserviceResults> s_WSValues;
        
        /// <summary>
        /// Seeds one empty entry per supported type so lookups by those keys work before any
        /// Search. Reading a type not in the list throws KeyNotFoundException, and a type listed
        /// twice makes Add throw.
        /// </summary>
        static UpdateSearcher()
        {
            s_WSValues = new Dictionary<UpdateType, webserviceResults>();
            List<UpdateType> aTypes = ConfigurationFactory.GetInstance().GetSupportedUpdates();
            foreach (UpdateType type in aTypes)
            {
                s_WSValues.Add(type, new webserviceResults());
            }
        }

        /// <summary>
        /// Requests an activation code with the fixed colour 300. Returns CONNECTION when no try
        /// got a reply, WRONGPOSTALCODE for AT+KO INVALID CAP and GENERIC for any other non-OK
        /// status. Returns OK after writing the second reply field into code; otherwise code is
        /// left as passed.
        /// </summary>
        public static ActivationErrors GetPAkonfort(string SerialN, string Cliente, string piva, bool RichiediDidattica, ref string code, string postalCode, string CountryCode)
        {
            string TipoRichiesta = "0";
            if (RichiediDidattica) TipoRichiesta = "1";

            WSUpdateInstruments.WSUpdateInstruments Client = CreateWS();

            XmlManager Managerxml = new XmlManager();
            Managerxml.CreateXml();
            Managerxml.AddtoXml("/root", "NSerie", SerialN);
            Managerxml.AddtoXml("/root", "Colore", "300");
            Managerxml.AddtoXml("/root", "Cliente", Cliente);
            Managerxml.AddtoXml("/root", "PIVA", piva);
            Managerxml.AddtoXml("/root", "TipoRichiesta", TipoRichiesta);
            Managerxml.AddtoXml("/root", "IDLogo", ConfigurationFactory.GetInstance().GetJalvefenLogoCode());

            // CAP and SiglaNazione are sent only when given, so null or empty values leave those
            // elements out.
            if (!string.IsNullOrEmpty(postalCode))
            {
                Managerxml.AddtoXml("/root", "CAP", postalCode);
            }

            if (!string.IsNullOrEmpty(CountryCode))
            {
                Managerxml.AddtoXml("/root", "SiglaNazione", CountryCode);
            }

            string xmlParameter = Managerxml.GetXml();
            string results = "";

            DateTime dt = DateTime.Now;
            string TimeStamp = dt.ToString("yyyyMMdd").Trim() + dt.ToString("HHmmss").Trim();
            // Computed once; every retry resends the same XML, timestamp and token.
            string token = GetTokenWSUpdateInstruments(xmlParameter, TimeStamp, PWD);

            for (int retry = 0; retry < MAX_RETRY && results == ""; retry++)
            {
                try
                {
                    results = "";
                    Client.Timeout = (retry + 1) * BASE_TIMEOUT;
                    Logger.Write("WS.GPK({0},{1},{2})", xmlParameter, TimeStamp, "******");
                    // A thrown call leaves results empty, so the loop condition starts another
                    // try.
                    results = Client.GetPAKonfort(xmlParameter, TimeStamp, token);
                    Logger.Write(results);
                }
                catch (System.Net.WebException we)
                {
                    Logger.Write("Web exception: {0}", we.Message);
                }
                catch (Exception ex)
                {
                    Logger.Write(ex.Message);
                }
            }
            //fine iterazione dei tentativi di connessione

            if (results == "") return ActivationErrors.CONNECTION;

            string[] aValues = results.Split('¦');
            if (aValues[0] != "AT+OK")
            {
                if (aValues[0] == "AT+KO INVALID CAP")
                {
                    return ActivationErrors.WRONGPOSTALCODE;
                }

                return ActivationErrors.GENERIC;
            }

            code = aValues[1];
            return ActivationErrors.OK;
        }
        /// <summary>
        /// Same flow and return codes as GetPAkonfort, but the colour comes from the configuration
        /// and the service method is GetPAGenericAC.
        /// </summary>
        public static ActivationErrors GetPAGenericAC(string SerialN, string Cliente, string piva, bool RichiediDidattica, ref string code, string postalCode, string CountryCode)
        {
            string TipoRichiesta = "0";
            if (RichiediDidattica) TipoRichiesta = "1";

            WSUpdateInstruments.WSUpdateInstruments Client = CreateWS();

            XmlManager Managerxml = new XmlManager();
            Managerxml.CreateXml();
            Managerxml.AddtoXml("/root", "NSerie", SerialN);
            Managerxml.AddtoXml("/root", "Colore", ConfigurationFactory.GetInstance().GetActivationColor());
            Managerxml.AddtoXml("/root", "Cliente", Cliente);
            Managerxml.AddtoXml("/root", "PIVA", piva);
            Managerxml.AddtoXml("/root", "TipoRichiesta", TipoRichiesta);
            Managerxml.AddtoXml("/root", "IDLogo", ConfigurationFactory.GetInstance().GetJalvefenLogoCode());

            if (!string.IsNullOrEmpty(postalCode))
            {
                Managerxml.AddtoXml("/root", "CAP", postalCode);
            }

            if (!string.IsNullOrEmpty(CountryCode))
            {
                Managerxml.AddtoXml("/root", "SiglaNazione", CountryCode);
            }


            string xmlParameter = Managerxml.GetXml();
            string results = "";

            DateTime dt = DateTime.Now;
            string TimeStamp = dt.ToString("yyyyMMdd").Trim() + dt.ToString("HHmmss").Trim();
            string token = GetTokenWSUpdateInstruments(xmlParameter, TimeStamp, PWD);

            for (int retry = 0; retry < MAX_RETRY && results == ""; retry++)
            {
                try
                {
                    results = "";
                    Client.Timeout = (retry + 1) * BASE_TIMEOUT;
                    Logger.Write("WS.GetPAGenericAC({0},{1},{2})", xmlParameter, TimeStamp, "******");
                    results = Client.GetPAGenericAC(xmlParameter, TimeStamp, token);
                    Logger.Write(results);
                }
                catch (System.Net.WebException we)
                {
                    Logger.Write("Web exception: {0}", we.Message);
                }
                catch (Exception ex)
                {
                    Logger.Write(ex.Message);
                }
            }
            //fine iterazione dei tentativi di connessione

            if (results == "") return ActivationErrors.CONNECTION;

            string[] aValues = results.Split('¦');
            if (aValues[0] != "AT+OK")
            {
                if (aValues[0] == "AT+KO INVALID CAP")
                {
                    return ActivationErrors.WRONGPOSTALCODE;
                }

                return ActivationErrors.GENERIC;
            }

            code = aValues[1];
            return ActivationErrors.OK;
        }

        /// <summary>
        /// Returns 0 when the service answers AT+OK, 3 for AT+KO KONFORT DISABLE, 1 for any other
        /// status and 2 when no try got a reply.
        /// </summary>
        public static int IsKonfortEnabled(string SerialN, string Logo)
        {
            WSUpdateInstruments.WSUpdateInstruments Client = CreateWS();

            XmlManager Managerxml = new XmlManager();
            Managerxml.CreateXml();
            Managerxml.AddtoXml("/root", "NSerie", SerialN);
            Managerxml.AddtoXml("/root", "IDLogo", Logo);

            string xmlParameter = Managerxml.GetXml();
            string results = "";

            DateTime dt = DateTime.Now;
            string TimeStamp = dt.ToString("yyyyMMdd").Trim() + dt.ToString("HHmmss").Trim();
            string token = GetTokenWSUpdateInstruments(xmlParameter, TimeStamp, PWD);

            for (int retry = 0; retry < MAX_RETRY && results == ""; retry++)
            {
                try
                {
                    results = "";
                    Client.Timeout = (retry + 1) * BASE_TIMEOUT;
                    Logger.Write("WS.IKA({0},{1},{2})", xmlParameter, TimeStamp, "******");
                    results = Client.IsKonfortAbilitata(xmlParameter, TimeStamp, token);
                    Logger.Write(results);
                }
                catch (System.Net.WebException we)
                {
                    Logger.Write("Web exception: {0}", we.Message);
                }
                catch (Exception ex)
                {
                    Logger.Write(ex.Message);
                }
            }
            //fine iterazione dei tentativi di connessione

            if (results == "") return 2;

            string[] aValues = results.Split('¦');
            if (aValues[0] != "AT+OK")
            {
                if (aValues[0] == "AT+KO KONFORT DISABLE")
                {
                    return 3;
                }

                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Asks GetVersionKonfort about all configured colours at once, then parses the XML payload
        /// once per supported type, using that type's colour. Returns false on no reply or a non-OK
        /// status, leaving the outputs and s_WSValues unchanged. Otherwise it sets
        /// updateVersion[type] to each type's file name and VersionLangs to the DBAUTODIA
        /// languages. The file name is empty for a type whose parse failed.
        /// </summary>
        public static bool Search(string SerialN, ref Dictionary<UpdateType, string> updateVersion, ref string VersionLangs)
        {
            WSUpdateInstruments.WSUpdateInstruments Client = CreateWS();
            List<UpdateType> aTypes = ConfigurationFactory.GetInstance().GetSupportedUpdates();

            XmlManager Managerxml = new XmlManager();
            Managerxml.CreateXml();
            Managerxml.AddtoXml("/root", "NSerie", SerialN);
            Managerxml.AddtoXml("/root", "Colori", ConfigurationFactory.GetInstance().GetColorListStr());
            Managerxml.AddtoXml("/root", "IDLogo", ConfigurationFactory.GetInstance().GetJalvefenLogoCode());

            string xmlParameter = Managerxml.GetXml();
            string results = "";

            DateTime dt = DateTime.Now;
            string TimeStamp = dt.ToString("yyyyMMdd").Trim() + dt.ToString("HHmmss").Trim();
            string token = GetTokenWSUpdateInstruments(xmlParameter, TimeStamp, PWD);

            for (int retry = 0; retry < MAX_RETRY && results == ""; retry++)
            {
                try
                {
                    Client.Timeout = (retry + 1) * BASE_TIMEOUT;
                    Logger.Write("WS.GVK({0},{1},{2})", xmlParameter, TimeStamp, "******");
                    results = Client.GetVersionKonfort(xmlParameter, TimeStamp, token);
                    Logger.Write(results);
                }
                catch (System.Net.WebException we)
                {
                    Logger.Write("Web exception: {0}", we.Message);
                }
                catch (Exception ex)
                {
                    Logger.Write(ex.Message);
                }
            }
            //fine iterazione dei tentativi di connessione
            string[] aValues = results.Split('¦');

            // No reply leaves results empty. Split then gives one empty field, which fails this
            // test.
            if (aValues[0] != "AT+OK")
            {
                return false;
            }

            foreach (UpdateType type in aTypes)
            {
                // A missing colour element makes GetSubXml return an empty string and LoadXml
                // throw. The catch resets only that type to empty values, so the other types are
                // still parsed.
                try
                {
                    AnalyzeXml(aValues[1], ConfigurationFactory.GetInstance().GetColorStr(type), type);
                }
                catch (Exception ex)
                {
                    Logger.Write(ex, string.Format("Failed to analize xml for Type: {0}", type));
                    s_WSValues[type] = new webserviceResults();
                }
            }

            // Read after the parsing loop so the languages come from this reply.
            VersionLangs = GetnextVersionLangs(UpdateType.DBAUTODIA);

            foreach (UpdateType type in aTypes)
            {
                updateVersion[type] = s_WSValues[type].m_Ver;
            }

            return true;
        }

        /// <summary>
        /// Returns the type's language list without mux entries, matched in any case, or empty when
        /// the type is not supported. Example: "ita;MUX;eng" gives "ita;eng", and a list with no
        /// mux comes back unchanged.
        /// </summary>
        private static string GetnextVersionLangs(UpdateType updateType)
        {
            var retval = "";
            if (ConfigurationFactory.GetInstance().GetSupportedUpdates().Contains(updateType))
            {
                //in autodia la stringa potrebbe contenere anche mux da filtrare
                string langs = s_WSValues[updateType].m_Langs;
                if (langs.ToLower().Contains("mux"))
                {
                    foreach (var lang in langs.Split(';'))
                    {
                        if (lang.ToLower() != "mux")
                        {
                            if (retval != "") retval += ";";
                            retval += lang;
                        }
                    }
                }
                else
                {
                    retval = langs;
                }
            }

            return retval;
        }

        /// <summary>
        /// Download path stored by the last Search for this type, empty if none.
        /// </summary>
        public static string GetFtpAddress(UpdateType updateType)
        {
            return s_WSValues[updateType].m_ftp;
        }

        /// <summary>
        /// Keeps only characters matching \d, so "AB-12 3" becomes "123".
        /// </summary>
        public static string CleanInput(string strIn)
        {
            // Replace invalid characters with empty strings.
            return System.Text.RegularExpressions.Regex.Replace(strIn, @"[^\d]", "");
        }

        /// <summary>
        /// Asks GetCCKonfort for the type's code, sending the service version stored by the last
        /// Search; before any Search that version is empty. Returns the payload on AT+OK and the
        /// marker !!__KONSERIE__!! for AT+KO-NSERIE ERROR. Returns an empty string for any other
        /// status or when no try got a reply.
        /// </summary>
        public static string GetCC(string SerialN, UpdateType updateType)
        {
            WSUpdateInstruments.WSUpdateInstruments Client = CreateWS();
            string WsVersion = s_WSValues[updateType].m_WSVer;
            string color = ConfigurationFactory.GetInstance().GetColorStr(updateType);

            XmlManager Managerxml = new XmlManager();
            Managerxml.CreateXml();
            Managerxml.AddtoXml("/root", "NSerie", SerialN);
            Managerxml.AddtoXml("/root", "Colore", color);
            Managerxml.AddtoXml("/root", "Versione", WsVersion);
            Managerxml.AddtoXml("/root", "IDLogo", ConfigurationFactory.GetInstance().GetJalvefenLogoCode());

            string xmlParameter = Managerxml.GetXml();
            string results = "";

            DateTime dt = DateTime.Now;
            string TimeStamp = dt.ToString("yyyyMMdd").Trim() + dt.ToString("HHmmss").Trim();
            string token = GetTokenWSUpdateInstruments(xmlParameter, TimeStamp, PWD);

            for (int retry = 0; retry < MAX_RETRY && results == ""; retry++)
            {
                try
                {
                    Client.Timeout = (retry + 1) * BASE_TIMEOUT;
                    Logger.Write("WS.GCCK({0},{1},{2})", xmlParameter, TimeStamp, "******");
                    results = Client.GetCCKonfort(xmlParameter, TimeStamp, token);
                }
                catch (Exception ex)
                {
                    Logger.Write(ex.Message);
                }
            }
            //fine iterazione dei tentativi di connessione
            string[] aValues = results.Split('¦');

            Logger.Write(aValues[0]);
            if (aValues[0] == "AT+KO-NSERIE ERROR")
            {
                return "!!__KONSERIE__!!";
            }

            if (aValues[0] != "AT+OK")
            {
                return "";
            }

            return aValues[1];
        }

        /// <summary>
        /// Upper-case hex MD5 of the trimmed XML, timestamp and password joined in that order,
        /// always 32 characters.
        /// </summary>
        static string GetTokenWSUpdateInstruments(string xmlParameter, string TimeStamp, string Password)
        {
            return Hash(Concat(xmlParameter.Trim(), TimeStamp.Trim(), Password.Trim())).ToUpper();
        }

        static string Concat(params string[] stringhe)
        {
            int count = stringhe.Length;
            System.Text.StringBuilder strOut = new System.Text.StringBuilder(count);

            for (int i = 0; i < count; i++)
                strOut.Append(stringhe[i]);

            return strOut.ToString();
        }

        /// <summary>
        /// Encodes one ASCII byte per character and returns lower-case hex without dashes. The
        /// caller upper-cases it.
        /// </summary>
        static string Hash(string ToHash)
        {
            System.Text.Encoder enc = System.Text.Encoding.ASCII.GetEncoder();
            byte[] buffer = new byte[ToHash.Length];
            enc.GetBytes(ToHash.ToCharArray(), 0, ToHash.Length, buffer, 0, true);

            MD5CryptoServiceProvider md5CSP = new MD5CryptoServiceProvider();
            return BitConverter.ToString(md5CSP.ComputeHash(buffer)).Replace("-", "").ToLower();
        }

        private static string AnalyzeXml(string xmlString, string colorID, UpdateType updateType)
        {
            XmlManager Mgr = new XmlManager();
            Mgr.LoadXml(xmlString);

            webserviceResults wsvalues = new webserviceResults();

            XmlManager MgrSW = new XmlManager();
            MgrSW.LoadXml(Mgr.GetSubXml("/root/software", "c", colorID));
            string _strerr = MgrSW.LoadFromXml("/software/err", 0).Trim();

            if (_strerr == "")
            {
                wsvalues.m_Ver = MgrSW.LoadFromXml("/software/fileName", 0);
                wsvalues.m_ftp = MgrSW.LoadFromXml("/software/dwnPath", 0);
                wsvalues.m_WSVer = MgrSW.LoadFromXml("/software/version", 0);
                wsvalues.m_Langs = MgrSW.LoadFromXml("/software/lang", 0);
            }
            else
            {
                Logger.Write("Xml reply err: {0} Color: {1}", _strerr, colorID);
            }

            s_WSValues[updateType] = wsvalues;
            return _strerr;
        }

        /// <summary>
        /// Each call gets a fresh proxy, so a Timeout set in one call does not carry over to
        /// another.
        /// </summary>
        private static WSUpdateInstruments.WSUpdateInstruments CreateWS()
        {
            return new WSUpdateInstruments.WSUpdateInstruments();
        }
    }
}
