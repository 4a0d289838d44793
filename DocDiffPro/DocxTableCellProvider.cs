using System.Linq;

namespace DocDiffPro
{
    using NPOI.XWPF.UserModel;

    /// <summary>
    /// Provide XWPFParagraph instance from table cell in DOCX file.
    /// XWPFTableCell class is used instead of XWPFDocument.
    /// </summary>
    public class DocxTableCellProvider : DocxDocumentBuilder.IParagraphProvider
    {
        private XWPFTableCell m_cell;
        /// <summary>
        /// A new table cell already holds one paragraph, so the first request reuses it instead of
        /// leaving it empty.
        /// </summary>
        private bool m_isFirstPara = true;
        public DocxTableCellProvider(XWPFTableCell cell)
        {
            m_cell = cell;
        }

        public XWPFParagraph CreateParagraph()
        {
            if (m_isFirstPara)
            {
                m_isFirstPara = false;
                // Assumes the cell has at least one paragraph, as a freshly created cell does.
                return m_cell.Paragraphs[0];
            }
            else
                return m_cell.AddParagraph();
        }
    }
}
