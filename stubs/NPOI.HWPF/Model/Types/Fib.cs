// Part of a small replacement for the NPOI HWPF that DocumentLoaderW2003 uses: the few File
// Information Block (FIB) fields that locate the text, paragraph properties and styles ([MS-DOC] 2.5).
using System;
using System.IO;

namespace NPOI.HWPF.Model.Types
{
    internal sealed class Fib
    {
        internal string tableStreamName;
        internal int fcStshf;
        internal int fcPlcfBtePapx;
        internal int lcbPlcfBtePapx;
        internal int fcClx;

        internal Fib(byte[] wordDocument)
        {
            // FibBase: wIdent 0xA5EC, nFib 0x00C1 from Word 97 on; bit 9 of the flags at 0x0A is
            // fWhichTblStm.
            if (BitConverter.ToUInt16(wordDocument, 0) != 0xA5EC || BitConverter.ToUInt16(wordDocument, 2) < 0x00C1)
            {
                throw new InvalidDataException("Not a Word 97-2003 document.");
            }
            tableStreamName = (wordDocument[0x0B] & 0x02) != 0 ? "1Table" : "0Table";

            // FibBase is 32 bytes, then csw and fibRgW, cslw and fibRgLw, cbRgFcLcb and
            // fibRgFcLcbBlob, each part sized by its count.
            int pos = 32;
            pos += 2 + 2 * BitConverter.ToUInt16(wordDocument, pos);
            pos += 2 + 4 * BitConverter.ToUInt16(wordDocument, pos);
            int rgFcLcb = pos + 2;

            // FibRgFcLcb97 holds fc/lcb pairs: fcStshf is pair 1, fcPlcfBtePapx pair 13 and
            // fcClx pair 33.
            fcStshf = BitConverter.ToInt32(wordDocument, rgFcLcb + 8 * 1);
            fcPlcfBtePapx = BitConverter.ToInt32(wordDocument, rgFcLcb + 8 * 13);
            lcbPlcfBtePapx = BitConverter.ToInt32(wordDocument, rgFcLcb + 8 * 13 + 4);
            fcClx = BitConverter.ToInt32(wordDocument, rgFcLcb + 8 * 33);
        }
    }
}
