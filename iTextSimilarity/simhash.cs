/*
 * Computes a 64-bit SimHash fingerprint for a token list or a set of sentences. Each feature
 * string is hashed with HashOf, and every bit of that hash casts a +1 or -1 vote into a shared
 * 64-slot vector. Bit i of the fingerprint is then set wherever the vote total is zero or more.
 * Two fingerprints are compared by Hamming distance, so similar texts differ in few bits. The
 * static helpers convert a 64-bit value to and from hex text and render it as binary.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text;

namespace iTextSimilarity
{
    public sealed class SimHash
    {
        /// <summary>
        /// Starts at zero; the constructors only OR bits into it, so each bit not set by a vote
        /// stays 0.
        /// </summary>
        private ulong m_value;

        public ulong Value
        {
            get { return m_value; }
        }

        /// <summary>
        /// 64-bit BKDR-style hash: hash = c + hash*65599 (via shifts), kept modulo 2^64 by the
        /// mask. BigInteger keeps the intermediate result from overflowing. An empty string hashes
        /// to 0.
        /// </summary>
        public static ulong HashOf(string str)
        {
            ulong BKDRHash()
            {
                BigInteger hash = new BigInteger(0);
                BigInteger mask = new BigInteger(ulong.MaxValue);
                char[] chars = str.ToCharArray();
                foreach (var c in chars)
                {
                    // Shifting by 6 and 16 and subtracting once multiplies by 64+65536-1 = 65599;
                    // the mask keeps the low 64 bits. For example, "ab" gives 97*65599 + 98 =
                    // 6363201.
                    hash = (new BigInteger(c) + ((hash << 6) + (hash << 16) - hash)) & mask;
                }
                return (ulong)hash;
            }

            if (str.Length > 0) return BKDRHash(); else return 0;
        }

        // vec -- target vector
        public SimHash(List<Token> tokens)
        {
            int[] vec = new int[64];
            this.AccumulateHashToVector(in vec, tokens);

            // The mask walks from bit 0 to bit 63, so vec[i] decides bit i.
            ulong mask = 0x0000000000000001;
            for (int i = 0; i < 64; i++)
            {
                // Ties set the bit, so a list with no hashable features ends with every bit set,
                // that is ulong.MaxValue.
                if (vec[i] >= 0) this.m_value |= mask;
                mask = mask << 1;
            }
        }

        public SimHash(List<Sentence> sentences)
        {
            int[] vec = new int[64];

            foreach (var item in sentences)
            {
                // All sentences vote into one vector, so the result fingerprints the whole text
                // rather than any single sentence.
                this.AccumulateHashToVector(in vec, item.tokens);
            }

            ulong mask = 0x0000000000000001;
            for (int i = 0; i < 64; i++)
            {
                if (vec[i] >= 0) this.m_value |= mask;
                mask = mask << 1;
            }
        }

        private static readonly char[] m_hexChars = new char[]
        {
            '0','1','2','3','4','5','6','7','8','9','a','b','c','d','e','f'
        };

        private static readonly string[] m_binStrs = new string[]
        {
            "0000","0001","0010","0011","0100","0101","0110","0111",
            "1000","1001","1010","1011","1100","1101","1110","1111"
        };

        /// <summary>
        /// Features are words and numbers repeated up to at least 3 characters (for example "a"
        /// becomes "aaa" and "ab" becomes "ababab") and non-English characters tripled. Symbols
        /// contribute nothing. The array is changed in place, since `in` only fixes the reference.
        /// </summary>
        private void AccumulateHashToVector(in int[] vec, List<Token> tokens)
        {
            StringBuilder build = new StringBuilder();

            foreach (var token in tokens)
            {
                string s = string.Empty;
                if (token.tokenType == Token.Word || token.tokenType == Token.Number)
                {
                    if (token.str.Length < 3)
                    {
                        build.Clear();
                        while (build.Length < 3) build.Append(token.str);
                        s = build.ToString();
                    }
                    else s = token.str;
                }
                else if (token.tokenType == Token.NonEngChar)
                {
                    build.Clear();
                    build.Append(token.chr);
                    build.Append(token.chr);
                    build.Append(token.chr);
                    s = build.ToString();
                }
                // Tokens of any other type leave s empty and cast no votes.
                if (!string.IsNullOrEmpty(s))
                {
                    ulong hashV = HashOf(s);

                    ulong featureMask = 0x0000000000000001;
                    for (int i = 0; i < 64; i++)
                    {
                        // Every feature votes on all 64 bits, so a feature's weight equals how
                        // often it occurs.
                        if ((hashV & featureMask) != 0)
                        {
                            vec[i] = vec[i] + 1;
                        }
                        else
                        {
                            vec[i] = vec[i] - 1;
                        }
                        featureMask <<= 1;
                    }
                }
            }
        }

        /// <summary>
        /// Counts the differing bits, from 0 to 64.
        /// </summary>
        public int GetHammingDistance(SimHash another)
        {
            ulong x = this.m_value ^ another.Value;
            int distance = 0;
            for (int j = 0; j < 64; j++)
            {
                // Tests the lowest bit and shifts right; 64 passes cover every bit of the XOR.
                if ((x & 0x0000000000000001) == 0x0000000000000001) distance++;
                x >>= 1;
            }
            return distance;
        }

        public static string ToHexString(ulong value)
        {
            StringBuilder build = new StringBuilder();
            ulong tmp = value;
            ulong r = 0;
            for (int i = 0; i < 16; i++)
            {
                // Takes the low nibble and inserts its digit at the front, so the result always
                // has 16 digits, most significant first, with leading zeros; 255 gives
                // "00000000000000ff".
                r = tmp & 0x000000000000000f;
                tmp = tmp >> 4;
                build.Insert(0, m_hexChars[(int)r]);
            }
            return build.ToString();
        }

        /// <summary>
        /// Always 64 characters, most significant nibble first.
        /// </summary>
        public static string ToBinaryString(ulong value)
        {
            StringBuilder build = new StringBuilder();
            ulong tmp = value;
            ulong r = 0;
            for (int i = 0; i < 16; i++)
            {
                r = tmp & 0x000000000000000f;
                tmp = tmp >> 4;
                build.Insert(0, m_binStrs[(int)r]);
            }
            return build.ToString();
        }

        /// <summary>
        /// Characters that are not hex digits are skipped, not rejected. More than 16 digits shift
        /// older digits out of the 64-bit value.
        /// </summary>
        public static ulong ToUInt64(string hexStr)
        {
            // Lowercasing lets 'A' to 'F' match the lowercase digit table.
            hexStr = hexStr.ToLower();
            ulong value = 0;
            ulong t;
            bool bFound = false;
            foreach (var item in hexStr)
            {
                bFound = false;
                t = 0;
                for (int i = 0; i < m_hexChars.Length; i++)
                {
                    if (item.Equals(m_hexChars[i]))
                    {
                        t = (ulong)i;
                        bFound = true;
                        break;
                    }
                }
                if (bFound)
                {
                    // Each accepted digit shifts the value up four bits before it is added, so
                    // "ff" yields 255 and "0x1f" yields 0x01f = 31, because 'x' is skipped.
                    value = value << 4;
                    value += t;
                }
            }
            return value;
        }
    }
}
