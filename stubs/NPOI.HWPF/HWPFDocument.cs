// Part of a small replacement for the NPOI HWPF that DocumentLoaderW2003 uses: reads a Word 97-2003
// binary document ([MS-DOC]) through NPOI's POIFS, keeping the paragraphs of the whole text (main
// document, then footnotes, headers, comments, endnotes and text boxes) with their style indexes,
// and the style sheet.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NPOI.HWPF.Model;
using NPOI.HWPF.Model.Types;
using NPOI.HWPF.UserModel;
using NPOI.POIFS.FileSystem;

namespace NPOI.HWPF
{
    public class HWPFDocument
    {
        private readonly Range m_range;
        private readonly StyleSheet m_styleSheet;

        /// <summary>
        /// Reads everything in here, so the stream may be closed afterwards. Throws when the
        /// stream is not an OLE2 file holding a Word 97-2003 document.
        /// </summary>
        public HWPFDocument(Stream stream)
        {
            POIFSFileSystem fs = new POIFSFileSystem(stream);
            byte[] wordDocument = ReadEntry(fs, "WordDocument");
            Fib fib = new Fib(wordDocument);
            byte[] table = ReadEntry(fs, fib.tableStreamName);
            m_styleSheet = new StyleSheet(table, fib.fcStshf);
            m_range = new Range(ReadParagraphs(wordDocument, table, fib));
        }

        public Range GetOverallRange()
        {
            return m_range;
        }

        public StyleSheet GetStyleSheet()
        {
            return m_styleSheet;
        }

        private static byte[] ReadEntry(POIFSFileSystem fs, string name)
        {
            DocumentEntry entry = (DocumentEntry)fs.Root.GetEntry(name);
            byte[] data = new byte[entry.Size];
            using (DocumentInputStream dis = fs.CreateDocumentInputStream(name))
            {
                dis.ReadFully(data);
            }
            return data;
        }

        /// <summary>
        /// Walks every piece of the piece table, which holds the main document text and then the
        /// other parts, and ends a paragraph at each paragraph mark, cell mark or section mark.
        /// </summary>
        private static List<Paragraph> ReadParagraphs(byte[] wordDocument, byte[] table, Fib fib)
        {
            // Clx: Prc entries (clxt 0x01, cbGrpprl, GrpPrl) are skipped up to the Pcdt (clxt 0x02,
            // lcb, PlcPcd). PlcPcd holds n + 1 CPs, then n 8-byte Pcds with FcCompressed at 2.
            int pos = fib.fcClx;
            while (table[pos] == 0x01)
            {
                pos += 3 + BitConverter.ToInt16(table, pos + 1);
            }
            int plcPcd = pos + 5;
            int n = (BitConverter.ToInt32(table, pos + 1) - 4) / 12;

            Encoding cp1252 = Encoding.GetEncoding(1252);
            List<Paragraph> paragraphs = new List<Paragraph>();
            StringBuilder sb = new StringBuilder();
            int fc = 0;
            for (int k = 0; k < n; ++k)
            {
                int cpFirst = BitConverter.ToInt32(table, plcPcd + 4 * k);
                int cpLim = BitConverter.ToInt32(table, plcPcd + 4 * (k + 1));
                if (cpFirst >= cpLim)
                {
                    continue;
                }
                // Compressed pieces hold 8-bit cp1252 characters at fc / 2, the others UTF-16.
                uint fcCompressed = BitConverter.ToUInt32(table, plcPcd + 4 * (n + 1) + 8 * k + 2);
                bool compressed = (fcCompressed & 0x40000000) != 0;
                int fcPiece = (int)(fcCompressed & 0x3FFFFFFF);
                int count = cpLim - cpFirst;
                string text = compressed ? cp1252.GetString(wordDocument, fcPiece / 2, count)
                                         : Encoding.Unicode.GetString(wordDocument, fcPiece, 2 * count);
                for (int i = 0; i < count; ++i)
                {
                    sb.Append(text[i]);
                    fc = compressed ? fcPiece / 2 + i : fcPiece + 2 * i;
                    if (text[i] == '\r' || text[i] == '\x07' || text[i] == '\x0C')
                    {
                        paragraphs.Add(new Paragraph(sb.ToString(), FindIstd(wordDocument, table, fib, fc)));
                        sb.Clear();
                    }
                }
            }
            if (sb.Length > 0)
            {
                paragraphs.Add(new Paragraph(sb.ToString(), FindIstd(wordDocument, table, fib, fc)));
            }
            return paragraphs;
        }

        /// <summary>
        /// Finds the istd of the paragraph whose mark is at fc in the WordDocument stream, or 0
        /// (Normal) when no PAPX covers it.
        /// </summary>
        private static int FindIstd(byte[] wordDocument, byte[] table, Fib fib, int fc)
        {
            // PlcBtePapx: n + 1 FCs, then n PnFkpPapx whose low 22 bits number a 512-byte FKP page.
            int n = (fib.lcbPlcfBtePapx - 4) / 8;
            for (int k = 0; k < n; ++k)
            {
                int plc = fib.fcPlcfBtePapx;
                if (fc < BitConverter.ToInt32(table, plc + 4 * k)
                    || fc >= BitConverter.ToInt32(table, plc + 4 * (k + 1)))
                {
                    continue;
                }
                // PapxFkp: cpara + 1 rgfc, then cpara 13-byte BxPap, cpara in the last byte.
                int page = (BitConverter.ToInt32(table, plc + 4 * (n + 1) + 4 * k) & 0x3FFFFF) * 512;
                int cpara = wordDocument[page + 511];
                for (int i = 0; i < cpara; ++i)
                {
                    if (fc < BitConverter.ToInt32(wordDocument, page + 4 * i)
                        || fc >= BitConverter.ToInt32(wordDocument, page + 4 * (i + 1)))
                    {
                        continue;
                    }
                    // BxPap.bOffset * 2 locates the PapxInFkp: cb, and a second cb when cb is 0,
                    // then GrpPrlAndIstd, which starts with the istd.
                    int bOffset = wordDocument[page + 4 * (cpara + 1) + 13 * i];
                    if (bOffset == 0)
                    {
                        return 0;
                    }
                    int papx = page + 2 * bOffset;
                    return BitConverter.ToUInt16(wordDocument, wordDocument[papx] != 0 ? papx + 1 : papx + 2);
                }
            }
            return 0;
        }
    }
}
