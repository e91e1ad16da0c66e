/*
 * Holds the web service retry settings and the token signing used outside UpdateSearcher.
 * GetTokenWSUpdateInstruments joins the trimmed request XML, timestamp and password in that order
 * and returns the upper-case hex MD5, as UpdateSearcher does.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using LanvaVex.Config;

namespace LanvaVex
{
    public class wsutils
    {
        public static string PWD_WSUI = "WS_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Static and writable, so any code can change the retry count and base timeout that
        /// DranovexManager reads.
        /// </summary>
        public static int MAX_RETRY = 3;
        public static int BASE_TIMEOUT = 6000; //6 secondi

        public static string GetTokenWSUpdateInstruments(string xmlParameter, string TimeStamp, string Password)
        {
            return Hash(Concat(xmlParameter.Trim(), TimeStamp.Trim(), Password.Trim())).ToUpper();
        }

        static string Concat(params string[] stringhe)
        {
            int count = stringhe.Length;
            System.Text.StringBuilder strOut = new StringBuilder(count);

            for (int i = 0; i < count; i++)
                strOut.Append(stringhe[i]);

            return strOut.ToString();
        }

        static string Hash(string ToHash)
        {
            System.Text.Encoder enc = System.Text.Encoding.ASCII.GetEncoder();
            // ASCII gives one byte per character, so the buffer length equals the string length.
            byte[] buffer = new byte[ToHash.Length];
            enc.GetBytes(ToHash.ToCharArray(), 0, ToHash.Length, buffer, 0, true);

            MD5CryptoServiceProvider md5CSP = new MD5CryptoServiceProvider();
            return BitConverter.ToString(md5CSP.ComputeHash(buffer)).Replace("-", "").ToLower();
        }
    }
}
