/*
 * Adapts a whole XWPFDocument to IParagraphProvider, so each request appends a new paragraph at
 * the end of the document body.
 */
using System.Linq;

namespace DocDiffPro
{
    using System.Linq;
    using NPOI.XWPF.UserModel;

    /// <summary>
    /// Provide XWPFParagraph instance from XWPFDocumenet
    /// </summary>
    public class DocxDocumentProvider : DocxDocumentBuilder.IParagraphProvider
    {
        private XWPFDocument m_doc;

        public DocxDocumentProvider(XWPFDocument doc)
        {
            m_doc = doc;
        }
        public XWPFParagraph CreateParagraph()
        {
            return m_doc.CreateParagraph();
        }
    }
}
