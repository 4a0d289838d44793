// TEMPORARY compile-only skeleton; the helper replaces it with the real replacement.
using System;
using System.IO;
namespace NPOI.HWPF.Model.Types { internal class Placeholder { } }
namespace NPOI.HWPF.Model
{
    public class StyleDescription { public string GetName() { throw new NotImplementedException(); } }
    public class StyleSheet { public int NumStyles() { throw new NotImplementedException(); } public StyleDescription GetStyleDescription(int i) { throw new NotImplementedException(); } }
}
namespace NPOI.HWPF.UserModel
{
    public class Paragraph { public string Text { get { throw new NotImplementedException(); } } public int GetStyleIndex() { throw new NotImplementedException(); } }
    public class Range { public int NumParagraphs { get { throw new NotImplementedException(); } } public Paragraph GetParagraph(int i) { throw new NotImplementedException(); } }
}
namespace NPOI.HWPF
{
    public class HWPFDocument
    {
        public HWPFDocument(Stream s) { throw new NotImplementedException(); }
        public UserModel.Range GetOverallRange() { throw new NotImplementedException(); }
        public Model.StyleSheet GetStyleSheet() { throw new NotImplementedException(); }
    }
}
