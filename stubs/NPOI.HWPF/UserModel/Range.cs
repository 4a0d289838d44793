// Part of a small replacement for the NPOI HWPF that DocumentLoaderW2003 uses: the paragraphs of
// the whole text, in order: main document first, then the other parts.
using System.Collections.Generic;

namespace NPOI.HWPF.UserModel
{
    public class Range
    {
        private readonly List<Paragraph> m_paragraphs;

        internal Range(List<Paragraph> paragraphs)
        {
            m_paragraphs = paragraphs;
        }

        public int NumParagraphs
        {
            get { return m_paragraphs.Count; }
        }

        public Paragraph GetParagraph(int i)
        {
            return m_paragraphs[i];
        }
    }
}
