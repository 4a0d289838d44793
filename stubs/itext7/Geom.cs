// A small replacement for the iText 7 geometry and font classes that DocumentLoaderPdf uses:
// plain holders for the points and font names taken from PdfPig.
using System;

namespace iText.Kernel.Geom
{
    public class Vector
    {
        /// <summary>
        /// Index of the y coordinate for Get; 0 is x.
        /// </summary>
        public const int I2 = 1;

        private float[] m_vals;

        internal Vector(float x, float y)
        {
            m_vals = new float[] { x, y };
        }

        public float Get(int index)
        {
            return m_vals[index];
        }
    }

    public class LineSegment
    {
        private Vector m_start;
        private Vector m_end;

        internal LineSegment(Vector start, Vector end)
        {
            m_start = start;
            m_end = end;
        }

        public Vector GetStartPoint()
        {
            return m_start;
        }

        public Vector GetEndPoint()
        {
            return m_end;
        }
    }
}

namespace iText.IO.Font
{
    public class FontNames
    {
        private string m_fontName;

        internal FontNames(string fontName)
        {
            m_fontName = fontName;
        }

        public string GetFontName()
        {
            return m_fontName;
        }
    }

    public class FontProgram
    {
        private FontNames m_names;

        internal FontProgram(FontNames names)
        {
            m_names = names;
        }

        public FontNames GetFontNames()
        {
            return m_names;
        }
    }
}

namespace iText.Kernel.Font
{
    public class PdfFont
    {
        private iText.IO.Font.FontProgram m_program;

        internal PdfFont(iText.IO.Font.FontProgram program)
        {
            m_program = program;
        }

        public iText.IO.Font.FontProgram GetFontProgram()
        {
            return m_program;
        }
    }
}
