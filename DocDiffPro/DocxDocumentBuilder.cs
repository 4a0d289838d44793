/*
 * Writes a compared document's sentences into Word paragraphs through NPOI, one run per token.
 * Common tokens are red and modified tokens get a single underline; headings are bold and larger,
 * quotations italic and references gray. Paragraphs come from an IParagraphProvider, so the same
 * code can fill a whole document or a table cell. A new paragraph starts when the heading state
 * changes or after a sentence that ends with a carriage return.
 */
using System;
using System.Linq;
using System.Text;
using iTextSimilarity;
using NPOI.XWPF.UserModel;
using Document = iTextSimilarity.Document;
using System.Windows;

namespace DocDiffPro
{
    public class DocxDocumentBuilder
    {
        /// <summary>
        /// Interface to provide XWPFParagraph instance.
        /// </summary>
        public interface IParagraphProvider
        {
            XWPFParagraph CreateParagraph();
        }

        private Document m_doc;
        /// <summary>
        /// Zero when built with the one-argument constructor, which makes any set flag bit count.
        /// Otherwise it is a single-bit mask; for example, index 2 gives 4.
        /// </summary>
        private ulong m_setBit;

        public int TextSize = 10;
        public int HeadingTextSize = 14;
        /// <summary>
        /// Colors are six-digit hex RGB strings passed to SetColor.
        /// </summary>
        private string TextColor = "404040";
        private string HeadingTextColor = "000000";
        private string CommonTextColor = "FF0000";
        private string GrayTextColor = "A9A9A9";

        public DocxDocumentBuilder(Document doc)
        {
            m_doc = doc;
        }

        public DocxDocumentBuilder(Document doc, int index)
        {
            m_doc = doc;
            m_setBit = 1;

            if (index != 0)
            {
                m_setBit = (((ulong)1) << index);
            }
        }

        /// <summary>
        /// Set document body. 
        /// </summary>
        /// <param name="provider"></param>
        public void ToXWPFDocument(IParagraphProvider provider)
        {
            //
            // Start from 1st paragraph.
            //
            bool previousIsHeading = false;
            XWPFParagraph paragraph = provider.CreateParagraph();

            foreach (Sentence aSen in m_doc.sentences)
            {
                StringBuilder sb;
                int fontSize = TextSize;
                string textColor = TextColor;
                bool bold = false;
                bool italic = false;

                // A heading boundary forces a new paragraph unless the current paragraph has no
                // runs yet. This avoids leaving an empty paragraph, including when the first
                // sentence is a heading.
                if (aSen.isHeading != previousIsHeading)
                {
                    if (paragraph.Runs.Count > 0)
                    {
                        paragraph = provider.CreateParagraph();
                    }
                    previousIsHeading = aSen.isHeading;
                }

                if (aSen.isHeading)
                {
                    fontSize = HeadingTextSize;
                    textColor = HeadingTextColor;
                    bold = true;
                }

                if (aSen.isQuotation)
                {
                    italic = true;
                }

                // When a sentence is both a heading and a reference, the reference gray overrides
                // the heading color.
                if (aSen.isReference)
                {
                    textColor = GrayTextColor;
                }

                foreach (Token t in aSen.tokens)
                {
                    sb = new StringBuilder();

                    if (t.tokenType == Token.Word || t.tokenType == Token.Number)
                    {
                        sb.Append(t.str);
                    }
                    else
                    {
                        if (!t.chr.Equals('\0'))
                        {
                            sb.Append(t.chr);
                        }
                    }

                    if (t.isSpaced)
                    {
                        sb.Append(" ");
                    }

                    // Each token becomes its own run with the sentence's size, weight and style,
                    // so color and underline can differ from token to token.
                    var run = paragraph.CreateRun();
                    run.SetText(sb.ToString());
                    run.FontSize = fontSize;
                    run.IsBold = bold;
                    run.IsItalic = italic;

                    if (m_setBit == 0)
                    {
                        if (t.commonFlag != 0)
                            run.SetColor(CommonTextColor);
                        else
                            run.SetColor(textColor);
                    }
                    else
                    {
                        if ((t.commonFlag & m_setBit) != 0)
                            run.SetColor(CommonTextColor);
                        else
                            run.SetColor(textColor);
                    }


                    if (m_setBit == 0)
                    {
                        if (t.modifiedFlag != 0)
                        {
                            run.SetUnderline(UnderlinePatterns.Single);
                        }
                    }
                    else
                    {
                        if ((t.modifiedFlag & m_setBit) != 0)
                        {
                            run.SetUnderline(UnderlinePatterns.Single);
                        }
                    }
                    // No break is added on the sentence's last token. Breaks between sentences
                    // come only from the paragraph split below.
                    if (t.carryReturn && !t.Equals(aSen.tokens.Last()))
                    {
                        run.AddCarriageReturn();
                    }
                }
                // A sentence ending with carryReturn starts a new paragraph for the sentences that
                // follow. This is skipped after the final sentence so the output does not end in
                // an empty paragraph.
                if (aSen.carryReturn && !aSen.Equals(m_doc.sentences.Last()))
                {
                    paragraph = provider.CreateParagraph();
                }
            }
        }
    }
}
