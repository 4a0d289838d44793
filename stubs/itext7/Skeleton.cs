// TEMPORARY compile-only skeleton; the helper replaces it with the real replacement.
using System;
namespace iText.Kernel.Exceptions { public class BadPasswordException : Exception { } }
namespace iText.Kernel.Geom
{
    public class Vector { public const int I2 = 1; public float Get(int i) { throw new NotImplementedException(); } }
    public class LineSegment { public Vector GetStartPoint() { throw new NotImplementedException(); } public Vector GetEndPoint() { throw new NotImplementedException(); } }
}
namespace iText.IO.Font
{
    public class FontNames { public string GetFontName() { throw new NotImplementedException(); } }
    public class FontProgram { public FontNames GetFontNames() { throw new NotImplementedException(); } }
}
namespace iText.Kernel.Font { public class PdfFont { public iText.IO.Font.FontProgram GetFontProgram() { throw new NotImplementedException(); } } }
namespace iText.Kernel.Pdf
{
    public class ReaderProperties { public ReaderProperties SetPassword(byte[] p) { throw new NotImplementedException(); } }
    public class PdfReader { public PdfReader(string p) { } public PdfReader(string p, ReaderProperties r) { } public void Close() { } }
    public class PdfPage { }
    public class PdfDocument { public PdfDocument(PdfReader r) { } public int GetNumberOfPages() { throw new NotImplementedException(); } public PdfPage GetPage(int i) { throw new NotImplementedException(); } public void Close() { } }
}
namespace iText.Kernel.Pdf.Canvas.Parser.Data
{
    public interface IEventData { }
    public class TextRenderInfo : IEventData
    {
        public string GetText() { throw new NotImplementedException(); }
        public iText.Kernel.Geom.LineSegment GetBaseline() { throw new NotImplementedException(); }
        public iText.Kernel.Geom.LineSegment GetAscentLine() { throw new NotImplementedException(); }
        public iText.Kernel.Geom.LineSegment GetDescentLine() { throw new NotImplementedException(); }
        public iText.Kernel.Font.PdfFont GetFont() { throw new NotImplementedException(); }
    }
}
namespace iText.Kernel.Pdf.Canvas.Parser
{
    public enum EventType { RENDER_TEXT }
    public static class PdfTextExtractor { public static string GetTextFromPage(iText.Kernel.Pdf.PdfPage p, Listener.SimpleTextExtractionStrategy s) { throw new NotImplementedException(); } }
}
namespace iText.Kernel.Pdf.Canvas.Parser.Listener
{
    public class SimpleTextExtractionStrategy { public virtual void EventOccurred(Data.IEventData d, EventType t) { } }
}
