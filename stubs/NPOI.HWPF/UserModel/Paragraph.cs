// Part of a small replacement for the NPOI HWPF that DocumentLoaderW2003 uses: a paragraph of the
// document's text with its paragraph, cell or section mark and the index of its style.
namespace NPOI.HWPF.UserModel
{
    public class Paragraph
    {
        private readonly string m_text;
        private readonly int m_istd;

        internal Paragraph(string text, int istd)
        {
            m_text = text;
            m_istd = istd;
        }

        public string Text
        {
            get { return m_text; }
        }

        public int GetStyleIndex()
        {
            return m_istd;
        }
    }
}
