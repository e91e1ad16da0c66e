/*
 * Provides in-place, byte-wise transforms for SD card files. Crypt and UnCrypt substitute each
 * byte through a 256-entry lookup table, while the database variants XOR each byte with 0xAA or
 * 0xB2, optionally combined with a position-dependent mask built from KDB2. Every method works on
 * the first length bytes of the caller's array, walking from the last index down to zero, and
 * writes the results back into that same array. The XOR masks depend only on each byte's index, so
 * every XOR method is its own inverse, which is why UnCryptDatabase2 and UnCryptDbDia simply call
 * their encrypt counterparts.
 */
namespace BralaNix
{
    public class SdCardCrypt
    {
        #region CryptTable
        /// <summary>
        /// Indexed by the input byte value; 16 rows of 16 cover all 256 inputs, so any byte is a
        /// valid index.
        /// </summary>
        static private byte[] g_cryptTable = new byte[]{
177, 187, 221, 188, 231, 204,  30,  41, 158, 107, 248, 184, 139,  98,  36,  47, 
  6, 217, 246,  65, 131,  50, 191, 197, 198, 127, 164,  70, 120,  46,  40, 101, 
175,  73,  94,  78,   0,   5, 133, 172,  18, 238,  88, 137,  81, 166, 232, 242, 
 74, 222,  60, 113, 171, 229,  67, 100, 189,  64, 129, 210, 214, 211, 196,  75, 
224,  79, 140, 176, 195,  95, 136,  59,  71, 111,  43, 254, 105,  38, 143,  56, 
 62,  31, 243, 163,  97,  99, 106,  28, 145, 144,  61, 122,  53, 178, 219, 237, 
126, 155,  25,  13, 225, 124,  68, 201, 209,  21, 199, 173,  24, 123, 162,  15, 
233,   9,  84, 132, 240, 152,  86, 216,  12,   2, 250,  23,  26,  19, 226, 252, 
 52,  34,  39, 148, 218, 154,  51,  85,  22, 239,  69,  55, 192, 235,   8,  63, 
 92, 150, 247, 174,  14, 169,  96, 151,  10,  49, 149,  11,  35,  29, 167,  87, 
180,  45, 236, 241, 202, 223,  80,  57, 138, 255,  89, 215,  42,  48,  44, 109, 
112,  20, 194,  16, 249, 108, 168, 119,  76,  91,  32, 156, 116,  17, 207, 205, 
 77, 213, 104, 253, 220,   3, 190, 185, 206,  82, 203, 230, 227, 128, 170, 141, 
  1,  93, 121, 160, 118,  33, 125,  37,  27, 117, 165, 102,  83, 193, 110, 147, 
103, 212, 234,  66,   7,   4, 186,  90,  58, 244, 161, 114, 183, 200, 182, 251, 
181, 157, 228,  72, 208, 146, 153, 142,  54, 115, 179, 245, 130, 134, 159, 135};
        #endregion

        #region UncryptTable
        /// <summary>
        /// Lookup table for UnCrypt, indexed by the encrypted byte value; it also has 256 entries.
        /// </summary>
        static private byte[] g_uncryptTable = new byte[]{
 36, 208, 121, 197, 229,  37,  16, 228, 142, 113, 152, 155, 120,  99, 148, 111, 
179, 189,  40, 125, 177, 105, 136, 123, 108,  98, 124, 216,  87, 157,   6,  81, 
186, 213, 129, 156,  14, 215,  77, 130,  30,   7, 172,  74, 174, 161,  29,  15, 
173, 153,  21, 134, 128,  92, 248, 139,  79, 167, 232,  71,  50,  90,  80, 143, 
 57,  19, 227,  54, 102, 138,  27,  72, 243,  33,  48,  63, 184, 192,  35,  65, 
166,  44, 201, 220, 114, 135, 118, 159,  42, 170, 231, 185, 144, 209,  34,  69, 
150,  84,  13,  85,  55,  31, 219, 224, 194,  76,  86,   9, 181, 175, 222,  73, 
176,  51, 235, 249, 188, 217, 212, 183,  28, 210,  91, 109, 101, 214,  96,  25, 
205,  58, 252,  20, 115,  38, 253, 255,  70,  43, 168,  12,  66, 207, 247,  78, 
 89,  88, 245, 223, 131, 154, 145, 151, 117, 246, 133,  97, 187, 241,   8, 254, 
211, 234, 110,  83,  26, 218,  45, 158, 182, 149, 206,  52,  39, 107, 147,  32, 
 67,   0,  93, 250, 160, 240, 238, 236,  11, 199, 230,   1,   3,  56, 198,  22, 
140, 221, 178,  68,  62,  23,  24, 106, 237, 103, 164, 202,   5, 191, 200, 190, 
244, 104,  59,  61, 225, 193,  60, 171, 119,  17, 132,  94, 196,   2,  49, 165, 
 64, 100, 126, 204, 242,  53, 203,   4,  46, 112, 226, 141, 162,  95,  41, 137, 
116, 163,  47,  82, 233, 251,  18, 146,  10, 180, 122, 239, 127, 195,  75, 169};
        #endregion

        /// <summary>
        /// Thirty-two constants that CryptDatabaseCommon shifts and mixes into a one-byte mask for
        /// each position.
        /// </summary>
        static uint[] KDB2 = new uint[32] { 1116352408u, 1899447441u, 3049323471u, 3921009573u,
                                            961987163u, 1508970993u, 2453635748u, 2870763221u,
                                            3624381080u, 310598401u, 770255983u, 1249150122u,
                                            1555081692u, 1996064986u, 2554220882u, 113926993u,
                                            338241895u, 666307205u, 773529912u, 1294757372u,
                                            3600352804u, 4094571909u, 275423344u, 430227734u,
                                            506948616u, 659060556u, 883997877u, 958139571u,
                                            1322822218u, 1537002063u, 2428436474u, 3329325298u };        

        /// <summary>
        /// Substitutes the first length bytes in place, walking from the end; length must not
        /// exceed buffer.Length, and zero or negative leaves the buffer untouched.
        /// </summary>
        public static void Crypt(ref byte[] buffer, int length)
        {
            while (length-- > 0)
            {
                buffer[length] = g_cryptTable[buffer[length]];
            }
        }
        /// <summary>
        /// Same backward walk as Crypt, but each byte goes through g_uncryptTable; ReadInfo applies
        /// it before the database-specific XOR layer.
        /// </summary>
        public static void UnCrypt(ref byte[] buffer, int length)
        {
            while (length-- > 0)
            {
                buffer[length] = g_uncryptTable[buffer[length]];
            }
        }

        /// <summary>
        /// XOR with 0xAA, so running it twice restores the data; UnCryptDatabase performs the
        /// identical operation.
        /// </summary>
        public static void CryptDatabase(ref byte[] buffer, int length)
        {
            while (length-- > 0)
            {
                buffer[length] = (byte)(buffer[length] ^ 0xAA);
            }
        }
        public static void UnCryptDatabase(ref byte[] buffer, int length)
        {
            while (length-- > 0)
            {
                buffer[length] = (byte)(buffer[length] ^ 0xAA);
            }
        }

        public static void CryptDatabaseCommon(ref byte[] buffer, int length)
        {
            while (length-- > 0)
            {
                // The mask byte depends only on the index. i picks a pair of KDB2 words mirrored
                // around the middle, and d shifts them by complementary amounts. For index 40, i =
                // 8 and d = (40 / 31) % 4 = 1, so the mask is the low byte of (KDB2[8] >> 1) ^
                // (KDB2[23] >> 2). d steps every 31 bytes and wraps after 4 steps, while i wraps
                // every 32.
                int i = length % 32;
                int d = (length / 31) % 4;
                byte tmp = (byte)((KDB2[i] >> d) ^ (KDB2[31 - i] >> (3 - d)));
                buffer[length] = (byte)(buffer[length] ^ tmp);
            }
        }

        public static void CryptDatabase2(ref byte[] buffer, int length)
        {
            // length is passed by value, so it still holds the full count here, and the XOR loop
            // below covers the same bytes as the position mask.
            CryptDatabaseCommon(ref buffer, length);
            while (length-- > 0)
            {
                buffer[length] = (byte)(buffer[length] ^ 0xAA);
            }
        }
        public static void UnCryptDatabase2(ref byte[] buffer, int length)
        {
            // Both layers are XORs with masks fixed per index, so repeating the encryption undoes
            // it.
            CryptDatabase2(ref buffer, length);
        }

        public static void CryptDbDia(ref byte[] buffer, int length)
        {
            // Uses the same position mask as CryptDatabase2, followed by a constant 0xB2 instead
            // of 0xAA.
            CryptDatabaseCommon(ref buffer, length);
            while (length-- > 0)
            {
                buffer[length] = (byte)(buffer[length] ^ 0xB2);
            }
        }
        public static void UnCryptDbDia(ref byte[] buffer, int length)
        {
            CryptDbDia(ref buffer, length);
        }
    }
}
