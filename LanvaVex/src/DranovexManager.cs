/*
 * Decides by serial number whether an instrument's brand is DRANOVEX and, if so, creates an empty
 * marker file DRANOVEX581003.dat in the given SD folder. InitDranovexSD returns at once when the
 * marker already exists, so the web service is queried only when the file is absent. Check builds
 * an XML request holding the serial and signs it with a token from wsutils. It then calls
 * GetDetailKonfort with growing timeouts and reads the brand from the XML carried in the reply.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using LanvaVex.WSUpdateInstruments;

namespace LanvaVex
{
    public class DranovexManager
    {
        public void InitDranovexSD(string serialN, string SDPath)
        {
            Logger.Write("InitDranovexSD {0} {1}", serialN, SDPath);

            var filename = Path.Combine(SDPath, "DRANOVEX581003.dat");
            if (File.Exists(filename))
            {
                Logger.Write("PlaceHolder already exist, skipping");
                return;
            }

            bool isDranovex = Check(serialN);
            if (isDranovex)
            {
                try
                {
                    Logger.Write("DRANOVEX, creating placeHolder: {0}", filename);
                    // Dispose releases the handle that File.Create returns, leaving an empty file.
                    // A failure here is only logged.
                    File.Create(filename).Dispose();
                }
                catch (Exception ex)
                {
                    Logger.Write("cannot create placeHolder: {0}", ex.Message);
                }
            }
            else
            {
                Logger.Write("Not DRANOVEX, nothing to do");
            }
        }

        /// <summary>
        /// Returns true only when the reply starts with AT+OK and its second field is XML whose
        /// first /root/instrument/brand text is exactly DRANOVEX, case included.
        /// </summary>
        bool Check(string serialN)
        {
            var Client = new WSUpdateInstruments.WSUpdateInstruments();

            XmlManager Managerxml = new XmlManager();
            Managerxml.CreateXml();
            Managerxml.AddtoXml("/root", "NSerie", serialN);

            string xmlParameter = Managerxml.GetXml();
            string results = "";

            DateTime dt = DateTime.Now;
            // Fourteen digits from the local clock, date then time. The token is computed once and
            // reused for every retry.
            string TimeStamp = dt.ToString("yyyyMMdd").Trim() + dt.ToString("HHmmss").Trim();
            string token = wsutils.GetTokenWSUpdateInstruments(xmlParameter, TimeStamp, wsutils.PWD_WSUI);

            // Up to wsutils.MAX_RETRY tries, stopping at the first non-empty reply. With a 6000 ms
            // base the timeouts are 6000, 12000 and 18000 ms.
            for (int retry = 0; retry < wsutils.MAX_RETRY && results == ""; retry++)
            {
                try
                {
                    Client.Timeout = (retry + 1) * wsutils.BASE_TIMEOUT;
                    Logger.Write("WS.GDK({0},{1},{2})", xmlParameter, TimeStamp, "******");
                    results = Client.GetDetailKonfort(xmlParameter, TimeStamp, token);
                    Logger.Write(results);
                }
                catch (WebException we)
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

            // When every try failed, results is still empty, so Split yields one empty field and
            // this test returns false.
            if (aValues[0] != "AT+OK")
            {
                Logger.Write("GDK returned not OK");
                return false;
            }

            if (aValues.Count() < 2)
            {
                Logger.Write("GDK return value, missing arguments");
                return false;
            }

            var xmlString = aValues[1];
            Managerxml.LoadXml(xmlString);
            // LoadFromXml yields an empty string when the node is missing, so a reply without a
            // brand ends as false.
            var brand = Managerxml.LoadFromXml("/root/instrument/brand", 0);
            Logger.Write("Brand: {0}", brand);

            if (brand.Equals("DRANOVEX"))
            {
                return true;
            }

            return false;
        }

    }
}
