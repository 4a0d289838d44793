// A small replacement for the iText 7 text extraction classes that DocumentLoaderPdf uses: it
// hands the letters PdfPig reads from a page to the strategy as pieces of text, in the order the
// page draws them, spaces included.
using System;
using System.Text;
using iText.Kernel.Geom;
using iText.Kernel.Pdf.Canvas.Parser.Data;
using iText.Kernel.Pdf.Canvas.Parser.Listener;
using UglyToad.PdfPig.Content;

namespace iText.Kernel.Pdf.Canvas.Parser.Data
{
    public interface IEventData
    {
    }

    /// <summary>
    /// One piece of text. The ascent line lies one point size above the baseline and the descent
    /// line on it, so ascent minus descent is the piece's point size.
    /// </summary>
    public class TextRenderInfo : IEventData
    {
        private string m_text;
        private LineSegment m_baseline;
        private LineSegment m_ascent;
        private iText.Kernel.Font.PdfFont m_font;

        internal TextRenderInfo(string text, Letter first, Letter last)
        {
            float y = (float)first.StartBaseLine.Y;
            float x1 = (float)first.StartBaseLine.X;
            float x2 = (float)last.EndBaseLine.X;
            float size = (float)first.PointSize;
            m_text = text;
            m_baseline = new LineSegment(new Vector(x1, y), new Vector(x2, y));
            m_ascent = new LineSegment(new Vector(x1, y + size), new Vector(x2, y + size));
            m_font = new iText.Kernel.Font.PdfFont(new iText.IO.Font.FontProgram(new iText.IO.Font.FontNames(first.FontName)));
        }

        public string GetText()
        {
            return m_text;
        }

        public LineSegment GetBaseline()
        {
            return m_baseline;
        }

        public LineSegment GetAscentLine()
        {
            return m_ascent;
        }

        public LineSegment GetDescentLine()
        {
            return m_baseline;
        }

        public iText.Kernel.Font.PdfFont GetFont()
        {
            return m_font;
        }
    }
}

namespace iText.Kernel.Pdf.Canvas.Parser
{
    public enum EventType
    {
        RENDER_TEXT
    }

    public static class PdfTextExtractor
    {
        /// <summary>
        /// Sends the page's letters to the strategy in drawing order, as pieces of text that end
        /// where the baseline, font or size changes or the next letter does not start where the
        /// last one ended, and returns the pieces joined.
        /// </summary>
        public static string GetTextFromPage(PdfPage page, SimpleTextExtractionStrategy strategy)
        {
            StringBuilder text = new StringBuilder();
            StringBuilder piece = new StringBuilder();
            Letter first = null;
            Letter last = null;
            foreach (Letter letter in page.page.Letters)
            {
                if (last != null && (letter.StartBaseLine.Y != last.StartBaseLine.Y || letter.FontName != last.FontName
                    || letter.PointSize != last.PointSize || Math.Abs(letter.StartBaseLine.X - last.EndBaseLine.X) > 0.01))
                {
                    strategy.EventOccurred(new TextRenderInfo(piece.ToString(), first, last), EventType.RENDER_TEXT);
                    piece.Clear();
                }
                if (piece.Length == 0)
                {
                    first = letter;
                }
                piece.Append(letter.Value);
                text.Append(letter.Value);
                last = letter;
            }
            if (piece.Length > 0)
            {
                strategy.EventOccurred(new TextRenderInfo(piece.ToString(), first, last), EventType.RENDER_TEXT);
            }
            return text.ToString();
        }
    }
}

namespace iText.Kernel.Pdf.Canvas.Parser.Listener
{
    public class SimpleTextExtractionStrategy
    {
        public virtual void EventOccurred(IEventData data, EventType type)
        {
        }
    }
}
