// Part of a small replacement for the NPOI HWPF that DocumentLoaderW2003 uses: the style names
// read from the STSH in the table stream ([MS-DOC] 2.9.271).
using System;
using System.Collections.Generic;
using System.Text;

namespace NPOI.HWPF.Model
{
    public class StyleSheet
    {
        private readonly List<StyleDescription> m_styles = new List<StyleDescription>();

        internal StyleSheet(byte[] table, int fcStshf)
        {
            // cbStshi, then the Stshi whose Stshif starts with cstd and cbSTDBaseInFile, then
            // cstd LPStd entries: cbStd and an STD, which is empty when cbStd is 0.
            int cbStshi = BitConverter.ToUInt16(table, fcStshf);
            int cstd = BitConverter.ToUInt16(table, fcStshf + 2);
            int cbStdBase = BitConverter.ToUInt16(table, fcStshf + 4);
            int pos = fcStshf + 2 + cbStshi;
            for (int i = 0; i < cstd; ++i)
            {
                int cbStd = BitConverter.ToUInt16(table, pos);
                string name = string.Empty;
                if (cbStd != 0)
                {
                    // xstzName follows the Stdf: a character count, then UTF-16 characters.
                    int at = pos + 2 + cbStdBase;
                    name = Encoding.Unicode.GetString(table, at + 2, 2 * BitConverter.ToUInt16(table, at));
                }
                m_styles.Add(new StyleDescription(name));
                pos += 2 + cbStd;
            }
        }

        public int NumStyles()
        {
            return m_styles.Count;
        }

        public StyleDescription GetStyleDescription(int i)
        {
            return m_styles[i];
        }
    }
}
