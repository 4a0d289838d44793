// A small replacement for the iText 7 text extraction classes that DocumentLoaderPdf uses: it
// hands each word PdfPig finds on a page to the strategy as one piece of text.
using System;
using System.Collections.Generic;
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
    /// One word. The ascent line lies one point size above the baseline and the descent line on
    /// it, so ascent minus descent is the word's point size.
    /// </summary>
    public class TextRenderInfo : IEventData
    {
        private string m_text;
        private LineSegment m_baseline;
        private LineSegment m_ascent;
        private iText.Kernel.Font.PdfFont m_font;

        internal TextRenderInfo(Word word)
        {
            Letter first = word.Letters[0];
            Letter last = word.Letters[word.Letters.Count - 1];
            float y = (float)first.StartBaseLine.Y;
            float x1 = (float)first.StartBaseLine.X;
            float x2 = (float)last.EndBaseLine.X;
            float size = (float)first.PointSize;
            m_text = word.Text;
            m_baseline = new LineSegment(new Vector(x1, y), new Vector(x2, y));
            m_ascent = new LineSegment(new Vector(x1, y + size), new Vector(x2, y + size));
            m_font = new iText.Kernel.Font.PdfFont(new iText.IO.Font.FontProgram(new iText.IO.Font.FontNames(word.FontName)));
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
        /// Sends every word of the page, in PdfPig's order, to the strategy and returns the words
        /// joined by spaces.
        /// </summary>
        public static string GetTextFromPage(PdfPage page, SimpleTextExtractionStrategy strategy)
        {
            List<string> texts = new List<string>();
            foreach (Word word in page.page.GetWords())
            {
                strategy.EventOccurred(new TextRenderInfo(word), EventType.RENDER_TEXT);
                texts.Add(word.Text);
            }
            return string.Join(" ", texts);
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
