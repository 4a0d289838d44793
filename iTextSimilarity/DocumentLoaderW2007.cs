/*
 * Reads a .docx with NPOI XWPF and fills doc.sentences in paragraph order, returning false with
 * LastError set only when the file cannot be opened. Body paragraphs gather in one newline-joined
 * buffer that is segmented whenever a heading paragraph arrives and once more at the end. After a
 * heading ending in a references title, the style check stops, and each later paragraph is split
 * at line returns and flagged as a reference.
 */
using System;
using System.IO;
using System.Text;
using NPOI.XWPF.UserModel;
using System.Collections.Generic;

namespace iTextSimilarity
{
    /// <summary>
    /// Builds a Document from a .docx through NPOI XWPF, following the same heading and reference
    /// rules as the legacy Word loader.
    /// </summary>
    public sealed class DocumentLoaderW2007
    {
        public static string LastError = string.Empty;

        public static bool LoadFile(Document doc, string pathName)
        {
            XWPFDocument xdoc = null;
            bool foundRef = false;

            try
            {
                using (FileStream fs = new FileStream(pathName, FileMode.Open, System.IO.FileAccess.Read))
                {
                    xdoc = new XWPFDocument(fs);
                }
            }
            catch(Exception e)
            {
                LastError = e.Message;
                return false;
            }

            StringBuilder sb = new StringBuilder();
            foreach (XWPFParagraph p in xdoc.Paragraphs)
            {
                string txt = p.ParagraphText;
                // Whitespace-only paragraphs are skipped; the untrimmed txt is what gets buffered
                // and tokenized.
                if(txt.TrimEnd().Equals(string.Empty))
                {
                    continue;
                }
                if(!foundRef)
                {
                    string styleName = string.Empty;
                    // Headings are recognised from the style ID, not a style name; a paragraph
                    // with no style ID gets an empty name and stays body text.
                    if(p.StyleID != null)
                    {
                        styleName = p.StyleID.ToLower();
                    }
                    // A style ID of 1 or 2 is mapped to heading 1 or heading 2, so it counts as a
                    // heading.
                    if(styleName.Equals("1"))
                    {
                        styleName =  "heading 1";
                    }
                    else if(styleName.Equals("2"))
                    {
                        styleName = "heading 2";
                    }
                    if(styleName.Contains("heading"))
                    {
                        // Flush text before heading.
                        if (sb.Length > 0)
                        {
                            List<Sentence> curSentences = SentenceSegmenter.Segment(TokenSerializer.Tokenize(sb.ToString()));
                            doc.sentences.AddRange(curSentences);
                            sb.Clear();
                        }

                        // Add Heading.
                        string heading = txt.TrimEnd();
                        // A heading such as "References", or one ending in either of the two fixed
                        // titles here, switches on reference mode, and the heading sentences
                        // themselves take the new flag.
                        if (heading.EndsWith("參考文獻") || heading.EndsWith("參考資料"))
                        {
                            foundRef = true;
                        }
                        else
                        {
                            string tempStr = heading.ToLower().Trim();
                            if (tempStr.EndsWith("references") || tempStr.EndsWith("reference"))
                            {
                                foundRef = true;
                            }
                        }
                        List<Sentence> headingSentences = SentenceSegmenter.Segment(TokenSerializer.Tokenize(txt));
                        foreach (Sentence s in headingSentences)
                        {
                            s.isHeading = true;
                            s.isReference = foundRef;
                        }
                        doc.sentences.AddRange(headingSentences);
                        continue;
                    }
                    // Only a non-empty buffer gets the newline, so the first paragraph after a
                    // flush starts without a leading break.
                    if (sb.Length > 0)
                    {
                        sb.Append("\n");
                    }
                    sb.Append(txt);
                }
                else
                {
                    // A reference paragraph is segmented on its own by line returns, so its
                    // entries are never merged into the body buffer.
                    List<Sentence> curSentences = SentenceSegmenter.SegmentByReturn(TokenSerializer.Tokenize(txt));
                    foreach (Sentence s in curSentences)
                    {
                        s.isReference = true;
                    }
                    doc.sentences.AddRange(curSentences);
                    continue;
                }
            }

            if (sb.Length > 0)
            {
                // Flushes body text after the last heading, or the whole text of a document that
                // has no headings.
                List<Sentence> curSentences = SentenceSegmenter.Segment(TokenSerializer.Tokenize(sb.ToString()));
                doc.sentences.AddRange(curSentences);
                sb.Clear();
            }

            return true;
        }
    }
}
