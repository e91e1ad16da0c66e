/*
 * Decodes fixed-width integers and zero-terminated text from byte buffers. Also holds the
 * signature words the card readers compare against and a language index table.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BralaNix
{
    /// <summary>
    /// Little-endian readers for the decoded headers of the card's files.
    /// </summary>
    public static class Utilities
    {
        public static UInt32 Read32(byte[] buffer, int offset)
        {
            // Byte 0 is least significant: bytes 0x78 0x56 0x34 0x12 give 0x12345678.
            return (UInt32)(buffer[offset] | buffer[offset + 1] << 8 | buffer[offset + 2] << 16 | buffer[offset + 3] << 24);
        }

        public static UInt16 Read16(byte[] buffer, int offset)
        {
            return (UInt16)(buffer[offset] | buffer[offset + 1] << 8);
        }

        /// <summary>
        /// ASCII text of at most length bytes, ending at the first zero byte.
        /// </summary>
        public static string ReadStr(byte[] buffer, int offset, int length)
        {
            // Searches only from offset to offset+length-1, and with no zero byte the whole length
            // is decoded. Example: offset 4, length 8 and a zero at 7 give 3 bytes.
            int end = Array.IndexOf(buffer, (byte)0, offset, length);
            return Encoding.ASCII.GetString(buffer, offset, (end < 0 ? offset + length : end) - offset);
        }
    }

    public static class FileHeaderSign
    {
        /// <summary>
        /// Keyed by the names the readers look up, such as "fw", "fw744" and "acirga"; a missing
        /// key throws on lookup.
        /// </summary>
        public static Dictionary<string, UInt32> header_sign = new Dictionary<string, UInt32>()
        {
            { "fw", 0x1A57BE01 },
            { "fw744", 0x1A57BE02 },
            { "db_ace", 0x1A57BE20 },
            { "db_dia", 0x1A57BE21 },
            { "dl_res", 0x1A57BE22 },
            { "acirga", 0x1A57BE40 }
        };
    }

    public static class Languages
    {
        public static Dictionary<int, string> language_index = new Dictionary<int, string>()
        {
            { 0, "it" },
            { 1, "en" },
            { 2, "de" },
            { 3, "fr" },
            { 4, "es" }
        };
    }
}
