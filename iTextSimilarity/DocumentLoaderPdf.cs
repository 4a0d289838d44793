/*
 * Turns a PDF into sentences appended to a Document. TextLineExtractionStrategy gathers iText text
 * events into lines, joining chunks that share a rounded baseline and recording each line's
 * position and average font size. LoadFile then marks lines whose font size exceeds the rounded
 * average as headings and merges consecutive lines into paragraphs. Each finished paragraph goes
 * to FlushCurParagraph for tokenizing and segmenting. Once a heading ending in a references
 * keyword is seen, every later paragraph is split at line breaks and flagged as reference.
 * Failures return false with the message in the static LastError, shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas.Parser;
using iText.Kernel.Pdf.Canvas.Parser.Data;
using iText.Kernel.Pdf.Canvas.Parser.Listener;
using iText.Kernel.Exceptions;

namespace iTextSimilarity
{
    public sealed class DocumentLoaderPdf
    {
        /// <summary>
        /// One merged text line, with coordinates and font size rounded to whole PDF units.
        /// isHeading is set later by LoadFile, not during extraction.
        /// </summary>
        private sealed class PdfTextLine
        {
            public string text = string.Empty;
            public string fontName = string.Empty;
            public int pageNum;
            public int fontSize;
            public int baseLine;
            public int left;
            public int right;
            public bool isHeading;
        }

        /// <summary>
        /// Collects chunks into a pending line. The pending line reaches Lines only through Flush,
        /// so the caller must call Flush after the last page or the final line is lost.
        /// </summary>
        private sealed class TextLineExtractionStrategy : SimpleTextExtractionStrategy
        {
            private List<PdfTextLine> m_lines = new List<PdfTextLine>();
            public List<PdfTextLine> Lines { get { return m_lines; } }
            private int m_pageNum;
            private StringBuilder m_sb = new StringBuilder();
            private string m_fontName = string.Empty;
            private int m_baseLine;
            private int m_left;
            private int m_right;
            private float m_fontSizeSum;
            private int m_textItems = 0;

            public override void EventOccurred(IEventData data, EventType type)
            {
                if(type == EventType.RENDER_TEXT)
                {
                    TextRenderInfo textInfo = (TextRenderInfo)data;
                    string currText = textInfo.GetText();
                    if(string.IsNullOrWhiteSpace(currText))
                    {
                        // Ignore empty text.
                        return;
                    }

                    iText.Kernel.Geom.LineSegment baselineInfo = textInfo.GetBaseline();
                    iText.Kernel.Geom.Vector startP = baselineInfo.GetStartPoint();
                    // The rounded y of the baseline start identifies the line: chunks whose y
                    // rounds to the same value join the pending line.
                    int currBaseLine = (int)Math.Round(startP.Get(iText.Kernel.Geom.Vector.I2));
                    startP = textInfo.GetAscentLine().GetStartPoint();
                    // Font size is estimated as the vertical distance from the descent line to the
                    // ascent line at the chunk start.
                    float fontSize = startP.Get(iText.Kernel.Geom.Vector.I2);
                    startP = textInfo.GetDescentLine().GetStartPoint();
                    fontSize -= startP.Get(iText.Kernel.Geom.Vector.I2);
                    string fontName = string.Empty;

                    var pdfFont = textInfo.GetFont();
                    if(pdfFont != null)
                    {
                        fontName = pdfFont.GetFontProgram().GetFontNames().GetFontName();
                    }
                    
                    if(m_sb.Length > 0)
                    {
                        // A new baseline closes the pending line, and the current chunk then
                        // starts a fresh one below.
                        if(currBaseLine != m_baseLine)
                        {
                            // Flush collected text.
                            Flush();
                        }
                        else
                        {
                            startP = baselineInfo.GetStartPoint();
                            int currStart = (int)Math.Round(startP.Get(0));
                            // Example: with the pending line ending at x 100, a chunk starting at
                            // 102 gets a space before it, while one starting at 101 joins
                            // directly.
                            if(currStart - m_right > 1)
                            {
                                // Separate if spacing larger than 1 pixel.
                                m_sb.Append(" ");
                            }
                            m_sb.Append(currText);

                            // End point.
                            startP = baselineInfo.GetEndPoint();
                            m_right = (int)Math.Round(startP.Get(0));
                            // The sum and count let Flush average font size over all chunks of the
                            // line. The font name stays that of the first chunk.
                            m_fontSizeSum += fontSize;
                            ++m_textItems;
                            return;
                        }
                    }

                    // Create new item.
                    m_sb.Append(currText);
                    m_fontSizeSum = fontSize;
                    m_textItems = 1;
                    m_fontName = fontName;
                    m_baseLine = currBaseLine;

                    startP = baselineInfo.GetStartPoint();
                    m_left = (int)Math.Round(startP.Get(0));

                    startP = baselineInfo.GetEndPoint();
                    m_right = (int)Math.Round(startP.Get(0));
                }
            }

            /// <summary>
            /// Writes the pending line, if any, and resets the buffers. Chunks of sizes 10.4 and
            /// 11.8 average 11.1, stored as 11.
            /// </summary>
            public void Flush()
            {
                if(m_sb.Length == 0)
                {
                    return;
                }
                PdfTextLine newLine = new PdfTextLine();
                newLine.text = m_sb.ToString();
                newLine.pageNum = m_pageNum;
                newLine.baseLine = m_baseLine;
                newLine.left = m_left;
                newLine.right = m_right;
                newLine.fontName = m_fontName;
                newLine.fontSize = (int)Math.Round(m_fontSizeSum / m_textItems);
                m_lines.Add(newLine);

                m_sb.Clear();
                m_fontSizeSum = 0;
                m_textItems = 0;
            }
        }

        /// <summary>
        /// Static, so each LoadFile call overwrites what the previous call left. BadPasswordError
        /// is reset at the start of every call, but LastError keeps its old text after a successful
        /// load.
        /// </summary>
        public static string LastError = string.Empty;

        public static bool BadPasswordError = false;

        /// <summary>
        /// Returns false without touching doc if the file cannot be opened or the document cannot
        /// be built. Otherwise it appends to doc.sentences and returns true, even when no text was
        /// found. Exceptions during page extraction are not caught here; they propagate after the
        /// finally block closes the files.
        /// </summary>
        public static bool LoadFile(Document doc, string pathName, string Passwd)
        {
            BadPasswordError = false;
            PdfReader reader;
            PdfDocument pdfDoc;
            if (string.IsNullOrEmpty(Passwd))
            {
                try
                {
                    reader = new PdfReader(pathName);
                }
                catch (Exception e)
                {
                    LastError = e.Message;
                    return false;
                }
            }
            else
            {
                try
                {
                    ReaderProperties readerProperties = new ReaderProperties();
                    // The password is passed as ASCII bytes, so non-ASCII characters become '?'.
                    readerProperties.SetPassword(System.Text.Encoding.ASCII.GetBytes(Passwd));
                    reader = new PdfReader(pathName, readerProperties);
                }
                catch (Exception e)
                {
                    LastError = e.Message;
                    return false;
                }
            }
            try
            {
                // A rejected password is reported here as BadPasswordException and flagged
                // separately through BadPasswordError; the reader is closed on every failure path.
                pdfDoc = new PdfDocument(reader);
            }
            catch(BadPasswordException e)
            {
                LastError = e.Message;
                BadPasswordError = true;
                reader.Close();
                return false;
            }
            catch(Exception e)
            {
                LastError = e.Message;
                reader.Close();
                return false;
            }

            TextLineExtractionStrategy strategy = new TextLineExtractionStrategy();
            try
            {
                // Pages are numbered from 1. One strategy is shared across all pages, so Lines
                // holds every page's lines in order.
                for (int i = 1; i <= pdfDoc.GetNumberOfPages(); ++i)
                {
                    PdfTextExtractor.GetTextFromPage(pdfDoc.GetPage(i), strategy);
                }
                strategy.Flush();
            }
            finally
            {
                pdfDoc.Close();
                reader.Close();
            }

            if (strategy.Lines.Count > 0)
            {
                // Example: line sizes 10, 10, 10 and 14 average 11, so only the 14-unit line
                // becomes a heading. When all lines share one size, none is a heading.
                float fontAvg = 0;
                foreach (PdfTextLine line in strategy.Lines)
                {
                    fontAvg += line.fontSize;
                }
                int fontAvgInt = (int)Math.Round(fontAvg / strategy.Lines.Count);
                foreach (PdfTextLine line in strategy.Lines)
                {
                    if (line.fontSize > fontAvgInt)
                    {
                        line.isHeading = true;
                    }
                }
            }

            StringBuilder sb = new StringBuilder();
            // Merge text lines.
            PdfTextLine prevLine = null;
            // foundRef never turns back off, so everything after the references heading is treated
            // as reference material.
            bool foundRef = false;
            foreach (PdfTextLine line in strategy.Lines)
            {
                // True continues the current paragraph with a space; false means a break.
                bool continuesPara = true;
                if (prevLine != null)
                {
                    if (line.isHeading != prevLine.isHeading)
                    {
                        continuesPara = false;
                    }
                    else if (line.fontSize != prevLine.fontSize)
                    {
                        continuesPara = false;
                    }
                    else if (line.pageNum == prevLine.pageNum)
                    {
                        // PDF y grows upward, so the gap is positive when the line is lower on the
                        // page. With a 10-unit font the threshold is 15: a gap of 12 continues the
                        // paragraph, and a gap of 20 breaks it.
                        int lineGap = (prevLine.baseLine - line.baseLine);
                        int threshold = prevLine.fontSize * 3 / 2;
                        if (lineGap > threshold)
                        {
                            continuesPara = false;
                        }
                    }
                    // In references, a line starting left of the previous one opens a new entry,
                    // as in hanging-indent lists. This overrides every earlier test that would
                    // have continued the paragraph.
                    if (foundRef && line.left < prevLine.left)
                    {
                        continuesPara = false;
                    }
                }

                // continuesPara is only false when prevLine exists, so prevLine is never null
                // inside this branch.
                if (continuesPara == false)
                {
                    // A heading is always flushed as its own paragraph. Before that, its trimmed
                    // text is checked against two Chinese reference titles and, ignoring case,
                    // "reference" or "references". A matching heading itself then carries the
                    // reference flag.
                    if (prevLine.isHeading)
                    {
                        // Check the previous heading.
                        string headingStr = sb.ToString();
                        string heading = headingStr.TrimEnd();
                        if (heading.EndsWith("參考文獻") || heading.EndsWith("參考資料"))
                        {
                            foundRef = true;
                        }
                        else
                        {
                            string tempStr = heading.ToLower();
                            if (tempStr.EndsWith("references") || tempStr.EndsWith("reference"))
                            {
                                foundRef = true;
                            }
                        }

                        FlushCurParagraph(doc, prevLine, headingStr, foundRef);
                        sb.Clear();
                    }
                    else if (line.isHeading)
                    {
                        FlushCurParagraph(doc, prevLine, sb.ToString(), foundRef);
                        sb.Clear();
                    }
                    else
                    {
                        // A break between two body lines stays in the same paragraph as a newline,
                        // which reference segmentation later splits on.
                        sb.Append("\n");
                    }
                }
                else
                {
                    // The first line also takes this branch, so the accumulated text starts with a
                    // space.
                    sb.Append(" ");
                }

                sb.Append(line.text);
                prevLine = line;
            }

            // The last paragraph has no following line to trigger a break, so it is flushed here.
            if (sb.Length > 0)
            {
                FlushCurParagraph(doc, prevLine, sb.ToString(), foundRef);
            }

            return true;
        }
        /// <summary>
        /// Tokenizes one paragraph and appends its sentences to doc. Reference paragraphs are split
        /// at line breaks so each entry stays one sentence; others use normal sentence
        /// segmentation. Every sentence gets the heading flag of the line passed in, which callers
        /// give as the paragraph's last line.
        /// </summary>
        private static void FlushCurParagraph(Document doc, PdfTextLine line, string paraText, bool isReference)
        {
            List<Sentence> curSentences;
            List<Token> tokens = TokenSerializer.Tokenize(paraText);

            if (!isReference)
            {
                curSentences = SentenceSegmenter.Segment(tokens);
            }
            else
            {
                curSentences = SentenceSegmenter.SegmentByReturn(tokens);
            }
            foreach (Sentence s in curSentences)
            {
                s.isHeading = line.isHeading;
                s.isReference = isReference;
            }

            doc.sentences.AddRange(curSentences);
        }
    }
}
