/*
 * Writes temporary card folders whose headers match what SdCardManager reads. Every builder method
 * returns the same Card, so calls chain as in Full. A header is a 32-byte buffer filled by Put in
 * little-endian order. Write then passes it first through an optional inner Layer and afterwards
 * through SdCardCrypt.Crypt before saving it under Root.
 */
using System;
using System.IO;
using BralaNix;

namespace Tests
{
    /// <summary>
    /// Builds an SD card folder: each header encoded with SdCardCrypt's Crypt functions, the
    /// inverse of what the readers undo.
    /// </summary>
    class Card
    {
        /// <summary>
        /// A new GUID gives each Card its own folder, so cards never collide. Nothing here deletes
        /// the folder.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "card_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Matches the signature of SdCardCrypt's encoders, so DbAce2, DbAce, Diagnosis and
        /// DiagnosisLang can pass them as method groups.
        /// </summary>
        public delegate void Layer(ref byte[] buffer, int length);

        public Card() { Directory.CreateDirectory(Root); }

        /// <summary>
        /// Little-endian: value 0x0304 with size 2 sets b[offset] to 0x04 and b[offset+1] to 0x03.
        /// Bits above 8*size are dropped.
        /// </summary>
        public static void Put(byte[] b, int offset, uint value, int size)
        {
            for (int i = 0; i < size; i++) b[offset + i] = (byte)(value >> (8 * i));
        }
        /// <summary>
        /// Writes one byte per character, keeping only the low 8 bits. No terminator is written, so
        /// the text relies on the zeros already in the buffer.
        /// </summary>
        public static void Put(byte[] b, int offset, string text)
        {
            for (int i = 0; i < text.Length; i++) b[offset + i] = (byte)text[i];
        }

        /// <summary>A 32-byte header: sign at 0, then 16-bit values from offset 4 on.</summary>
        public Card Header(string file, string sign, Layer inner, params uint[] values16)
        {
            byte[] b = new byte[32];
            Put(b, 0, FileHeaderSign.header_sign[sign], 4);
            // Values land at offsets 4, 6, 8 and so on, so at most 14 values fit in 32 bytes. A
            // 15th would write past the buffer.
            for (int i = 0; i < values16.Length; i++) Put(b, 4 + 2 * i, values16[i], 2);
            return Write(file, b, inner);
        }

        public Card Write(string file, byte[] b, Layer inner)
        {
            // The inner layer runs first and Crypt last, so a reader has to undo Crypt before the
            // inner layer.
            if (inner != null) inner(ref b, b.Length);
            SdCardCrypt.Crypt(ref b, b.Length);
            string path = Path.Combine(Root, file);
            // Creates subfolders such as DIA/CAR that the file path needs.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, b);
            return this;
        }

        public Card Firmware(string file, string sign, uint major, uint minor, uint build, uint language)
        {
            // Layout: major at 4, minor at 6, build at 8, zero at 10, then language split into two
            // 16-bit halves at 12 and 14. For example, 70000 = 65536 + 4464 is stored as 4464 and
            // 1.
            return Header(file, sign, null, major, minor, build, 0, language & 0xFFFF, language >> 16);
        }

        public Card DbAce2(uint version)
        {
            byte[] b = new byte[32];
            Put(b, 0, FileHeaderSign.header_sign["db_ace"], 4);
            // Version at 8 and an eight-character text at 24 that fills the buffer up to offset
            // 31.
            Put(b, 8, version, 2);
            Put(b, 24, "01022026");
            return Write("db2.hex", b, SdCardCrypt.CryptDatabase2);
        }

        public Card DbAce(uint version)
        {
            byte[] b = new byte[32];
            // db.hex carries no signature. Its version is a single byte, so values above 255 are
            // cut to the low byte. The 17 characters from 13 fill offsets 13 to 29.
            b[12] = (byte)version;
            Put(b, 13, "12345678901022026");
            return Write("db.hex", b, SdCardCrypt.CryptDatabase);
        }

        /// <summary>dbdia.hex of an environment, with the environment code at 12.</summary>
        public Card Diagnosis(string env, uint version, uint patch, uint envCode)
        {
            // The zeros fill offsets 4 and 6, so version lands at 8, patch at 10 and the
            // environment code at 12.
            return Header("DIA/" + env + "/dbdia.hex", "db_dia", SdCardCrypt.CryptDbDia, 0, 0, version, patch, envCode);
        }

        public Card DiagnosisLang(string env, string lang, uint version, uint patch)
        {
            byte[] b = new byte[32];
            Put(b, 0, FileHeaderSign.header_sign["dl_res"], 4);
            Put(b, 8, version, 2);
            // A two-letter language fills offsets 10 and 11. A language longer than four
            // characters would run into the patch at 14.
            Put(b, 10, lang);
            Put(b, 14, patch, 2);
            return Write("DIA/" + env + "/dlstr_" + lang + ".res", b, SdCardCrypt.CryptDbDia);
        }

        public Card BusBoards(params uint[] version)
        {
            byte[] b = new byte[32];
            // A fixed 32-bit value is written at 0 in place of a header_sign entry. Four 32-bit
            // versions follow at 16, 20, 24 and 28, so exactly four values are needed.
            Put(b, 0, 441957906u, 4);
            for (int i = 0; i < 4; i++) Put(b, 16 + 4 * i, version[i], 4);
            return Write("appio.bin", b, null);
        }

        public Card Text(string file, string text)
        {
            // Written as plain text, with no encoding.
            File.WriteAllText(Path.Combine(Root, file), text);
            return this;
        }

        /// <summary>A card with one of every content type.</summary>
        public static Card Full()
        {
            // CAR, TRUCK and AGRI get environment codes 1, 2 and 7. BralaNixTests relies on these
            // and on de being written with version 300.
            return new Card()
                .Firmware("fw.bin", "fw", 2, 1, 5, 7)
                .Firmware("fw744.bin", "fw744", 3, 0, 2, 70000)
                .DbAce2(42)
                .Diagnosis("CAR", 314, 2, 1).DiagnosisLang("CAR", "it", 314, 3).DiagnosisLang("CAR", "de", 300, 1)
                .Diagnosis("TRUCK", 120, 0, 2)
                .Diagnosis("AGRI", 205, 1, 7)
                .Header("irga.bin", "acirga", null, 1, 4)
                .BusBoards(4, 3, 2, 0)
                .Text("ksys.ini", "name=x\nlanguage=it;de\n");
        }
    }
}
