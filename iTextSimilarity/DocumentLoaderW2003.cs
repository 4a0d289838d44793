/*
 * Reads a legacy binary Word file with NPOI HWPF and fills doc.sentences in paragraph order,
 * returning false with LastError set only when the file cannot be opened or parsed. Body
 * paragraphs gather in one newline-joined buffer that is segmented whenever a heading paragraph
 * arrives and once more at the end. After a heading ending in a references title, the style check
 * stops, and each later paragraph is split at line returns and flagged as a reference. A last pass
 * strips HYPERLINK tokens from every sentence in doc.
 */
using NPOI.HWPF;
using NPOI.HWPF.Model;
using NPOI.HWPF.UserModel;
using NPOI.HWPF.Model.Types;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace iTextSimilarity
{
    /// <summary>
    /// Builds a Document from a legacy binary Word file through NPOI HWPF. Paragraphs whose style
    /// name contains heading or title become heading sentences. Everything after a references
    /// heading is segmented line by line as references.
    /// </summary>
    public sealed class DocumentLoaderW2003
    {
        public static string LastError = string.Empty;

        public static bool LoadFile(Document doc, string pathName)
        {
            HWPFDocument hdoc = null;
            // Once set, foundRef stays true for the rest of the loop, so no later paragraph is
            // checked for a heading style.
            bool foundRef = false;

            try
            {
                using (FileStream fs = new FileStream(pathName, FileMode.Open, System.IO.FileAccess.Read))
                {
                    hdoc = new HWPFDocument(fs);
                }
            }
            catch(Exception e)
            {
                // This method writes LastError only on failure, so after a successful load it
                // still holds the message of an earlier failed call.
                LastError = e.Message;
                return false;
            }

            StringBuilder sb = new StringBuilder();
            Range r = hdoc.GetOverallRange();
            int numParagraphs = r.NumParagraphs;
            for(int i = 0; i < numParagraphs; ++i)
            {
                Paragraph p = r.GetParagraph(i);
                // TrimEnd is used only to detect blank paragraphs, which are skipped; the buffer
                // and the tokenizer below get the untrimmed p.Text.
                string txt = p.Text.TrimEnd();
                if(txt.Equals(string.Empty))
                {
                    continue;
                }
                if(!foundRef)
                {
                    // Check heading.
                    int styleIndex = p.GetStyleIndex();
                    string styleName  = string.Empty;
                    StyleSheet ss = hdoc.GetStyleSheet();
                    // A style index outside the style sheet leaves the name empty, so the
                    // paragraph is treated as body text.
                    if (ss.NumStyles() > styleIndex)
                    {
                        // Lower-casing lets a style named, for example, Heading 1 or Title match
                        // the checks below.
                        styleName = ss.GetStyleDescription(styleIndex).GetName().ToLower();
                    }


                    if (styleName.Contains("heading") || styleName.Contains("title"))
                    {
                        // Flush text before heading.
                        if (sb.Length > 0)
                        {
                            List<Sentence> curSentences = SentenceSegmenter.Segment(TokenSerializer.Tokenize(sb.ToString()));
                            doc.sentences.AddRange(curSentences);
                            sb.Clear();
                        }

                        // add heading.
                        string heading = p.Text.TrimEnd();
                        // The heading text itself is checked, so the references heading is flagged
                        // as a reference as well.
                        if (heading.EndsWith("參考文獻") || heading.EndsWith("參考資料"))
                        {
                            foundRef = true;
                        }
                        else
                        {
                            string tempStr = heading.ToLower().Trim();
                            // For a heading "5. References" the lower-cased text ends with
                            // "references", so foundRef is set; the word only in the middle of a
                            // heading does not match.
                            if (tempStr.EndsWith("references") || tempStr.EndsWith("reference"))
                            {
                                foundRef = true;
                            }
                        }
                        // The untrimmed p.Text is tokenized so the trailing paragraph mark reaches
                        // the tokenizer.
                        List<Sentence> headingSentences = SentenceSegmenter.Segment(TokenSerializer.Tokenize(p.Text));
                        foreach (Sentence s in headingSentences)
                        {
                            s.isHeading = true;
                            s.isReference = foundRef;
                        }
                        doc.sentences.AddRange(headingSentences);
                        continue;
                    }
                    if (sb.Length > 0)
                    {
                        sb.Append("\n");
                    }
                    sb.Append(p.Text);
                }
                else
                {
                    // In reference mode each paragraph is tokenized and split by line returns on
                    // its own, so it never joins the body buffer.
                    List<Sentence> curSentences = SentenceSegmenter.SegmentByReturn(TokenSerializer.Tokenize(p.Text));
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
                List<Sentence> curSentences = SentenceSegmenter.Segment(TokenSerializer.Tokenize(sb.ToString()));
                doc.sentences.AddRange(curSentences);
                sb.Clear();
            }

            // Check hyperlink and remove it.
            foreach (Sentence s in doc.sentences)
            {
                // tokenSize is the original count: i walks original positions while j indexes the
                // list as it shrinks. After a removal at j, the next token slides into slot j, so
                // j stays put. Example: a, HYPERLINK, x, y, z, b becomes a, b with i = 5 and j =
                // 1, and b is checked next.
                int tokenSize = s.tokens.Count;
                int i = 0;
                int j = 0;
                while (i < tokenSize)
                {
                    Token t = s.tokens[j];
                    if(t.tokenType == Token.Word && t.str.Equals(@"HYPERLINK"))
                    {
                        s.tokens.RemoveRange(j, Math.Min(4, s.tokens.Count - j));
                        i += 4;
                        continue;
                    }
                    ++i;
                    ++j;
                }
            }

            return true;
        }
    }
}
