/*
 * Builds a standalone HTML page that shows an evaluated document and a compared document side by
 * side. Shared tokens are shown in red, modified tokens are underlined, and matched sentences are
 * linked to each other. ToString first numbers the sentences of both documents, then calls
 * CreateHtmlPart once per document and wraps both fragments in a two-column table with an embedded
 * script. The bit chosen in the constructor decides which comparison the token flags are read for,
 * and the same index picks each evaluated sentence's counterpart from similarTo. Clicking a linked
 * sentence calls the script's pair function, which highlights both sentences and scrolls the
 * opposite column.
 */
using System;
using System.Linq;
using System.Text;
using iTextSimilarity;

namespace DocDiffPro
{
    /// <summary>
    /// Class to generate comparison report for a pair of documents
    /// </summary>
    public class CompareTableHtmlBuilder
    {
        /// <summary>
        /// Evaluated document, rendered in par_div. Its sentences find their counterpart through
        /// similarTo[m_docIndex].
        /// </summary>
        private DocumentForEval m_par;
        /// <summary>
        /// Compared document, rendered in orig_div. Its sentences link back through copiedby, and
        /// its CommonWords, Percentage, Similarity and IsManuallyCompared values fill the header.
        /// </summary>
        private DocumentForEval m_orig;

        //
        // When compare one-to-one, set m_docIndex to 0
        // Otherwise, the index selects the bit of the compared document.
        private int m_docIndex;
        /// <summary>
        /// Mask tested against each token's commonFlag and modifiedFlag; it stays 1, meaning bit 0,
        /// for index 0.
        /// </summary>
        private ulong m_setBit = 1;

        /// <summary>
        /// The original comes first and the paraphrase second. The index is also used directly as
        /// the position in similarTo, so it must lie within that list.
        /// </summary>
        public CompareTableHtmlBuilder(DocumentForEval original, DocumentForEval paraphrase, int index)
        {
            m_par = paraphrase;
            m_orig = original;
            m_docIndex = index;

            // Index 0 keeps the default mask of 1. Otherwise, for example, index 3 gives 1 << 3 =
            // 8, so only flag bit 3 counts. C# masks a ulong shift count to its low six bits, so
            // index 64 wraps back to bit 0.
            if (index != 0)
            {
                m_setBit = (((ulong)1) << index);
            }
        }

        /// <summary>
        /// Create HTML for a document
        /// </summary>
        /// <param name="doc">Document object</param>
        /// <param name="focusedOnOrig">Flag to identify document is paraphrased or original.
        /// If true, the document passed as doc parameter is the original.</param>
        /// <returns></returns>
        private string CreateHtmlPart(Document doc, bool focusedOnOrig)
        {
            // Walks the sentences once and tracks which heading, italic quotation and gray
            // reference wrappers are open. A tag is opened on the first sentence of a run and
            // closed when the run ends. hasH1 makes only the first heading run an h1, and every
            // later heading run becomes h2.
            bool isHeading = false;
            bool hasH1 = false;
            bool isQuotation = false;
            bool isReference = false;
            StringBuilder sb = new StringBuilder();

            string anchorPrefix = "par";
            string counterpart = "orig";
            string containerName = "orig_div";
            // Each side links to the opposite side. For the evaluated document, anchors are 'par'
            // + SenID, targets are 'orig' + SenID and the scrolled container is orig_div; the
            // original side swaps all three. For example, evaluated sentence 4 matched to original
            // sentence 9 gets id par4 and calls pair('par4', 'orig9', 'orig_div').
            if (focusedOnOrig)
            {
                anchorPrefix = "orig";
                counterpart = "par";
                containerName = "par_div";
            }

            foreach (Sentence sen in doc.sentences)
            {
                // Heading start
                if (sen.isHeading && !isHeading)
                {
                    // Open quotation and reference wrappers are closed before the heading tag
                    // opens, so they do not straddle the heading boundary. The checks below reopen
                    // them inside the heading if this sentence is also a quotation or reference.
                    if (isQuotation)
                    {
                        sb.Append("</i>");
                        isQuotation = false;
                    }
                    if (isReference)
                    {
                        sb.Append("</span>");
                        isReference = false;
                    }

                    if (!hasH1)
                        sb.Append("<h1>");
                    else
                        sb.Append("<h2>");

                    isHeading = true;
                }

                // Heading finished
                if (!sen.isHeading && isHeading)
                {
                    if (isQuotation)
                    {
                        sb.Append("</i>");
                        isQuotation = false;
                    }
                    if (isReference)
                    {
                        sb.Append("</span>");
                        isReference = false;
                    }

                    // The first heading run to finish sets hasH1, so every following heading opens
                    // as h2.
                    if (!hasH1)
                    {
                        sb.Append("</h1>");
                        hasH1 = true;
                    }
                    else
                        sb.Append("</h2>");

                    isHeading = false;
                }

                // The beginning of Quotation 
                if (sen.isQuotation && !isQuotation)
                {
                    sb.Append("<i>");
                    isQuotation = true;
                }

                // The end of Quotation
                if (!sen.isQuotation)
                {
                    if (isQuotation)
                    {
                        sb.Append("</i>");
                        isQuotation = false;
                    }
                }

                //
                // The beginning of quotation referring references
                // 
                if (sen.isReference && !isReference)
                {
                    sb.Append("<span style='color:darkgray'>");
                    isReference = true;
                }

                //
                // The end of quotation referring references
                // 
                if (!sen.isReference)
                {
                    if (isReference)
                    {
                        sb.Append("</span>");
                        isReference = false;
                    }
                }

                // A sentence without tokens emits no text and no anchor, but the wrapper state
                // above is still updated for it.
                if (sen.tokens.Count > 0)
                {
                    Sentence similar = null;
                    bool inRedcolor = false;
                    bool inUnderline = false;

                    //
                    // Retrieve the counterpart sentence.
                    //
                    if (!focusedOnOrig)
                    {
                        // The evaluated side takes its counterpart from similarTo at m_docIndex,
                        // while the original side uses copiedby. When neither is set, the sentence
                        // is rendered without a link.
                        if (sen.similarTo[m_docIndex] != null)
                            similar = sen.similarTo[m_docIndex];
                    }
                    else
                    {
                        if (sen.copiedby != null)
                            similar = sen.copiedby;
                    }

                    //
                    // Set Anchors for paraphrased sentence and original sentences
                    //
                    if (similar != null)
                    {
                        // SenID values come from the numbering done in ToString. That numbering
                        // has to run for both documents before either part is built, because the
                        // counterpart anchor uses the other document's IDs.
                        string anchor = anchorPrefix + sen.SenID.ToString();
                        string counterpartAnchor = counterpart + similar.SenID.ToString();

                        sb.Append("<a id='");
                        sb.Append(anchor);
                        sb.Append("' name='");
                        sb.Append(anchor);
                        sb.Append("' href=\"javascript: pair('");
                        sb.Append(anchor);
                        sb.Append("', '");
                        sb.Append(counterpartAnchor);
                        sb.Append("', '");
                        sb.Append(containerName);
                        sb.Append("')\">");
                    }

                    //
                    // Output html by tokens
                    //
                    foreach (Token t in sen.tokens)
                    {
                        // Red and underline state carry across tokens, so a stretch of consecutive
                        // flagged tokens is wrapped in one tag pair rather than one pair per
                        // token.
                        bool textSetModified = false;

                        //
                        // Modified
                        //
                        if ((t.modifiedFlag & m_setBit) != 0)
                        {
                            textSetModified = true;
                            if (inUnderline == false)
                            {
                                sb.Append("<u>");
                                inUnderline = true;
                            }
                        }

                        //
                        // Common
                        // 
                        if ((t.commonFlag & m_setBit) != 0)
                        {
                            if (inRedcolor == false)
                            {
                                sb.Append("<span style='color:red'>");
                                inRedcolor = true;
                            }
                        }
                        else
                        {
                            if (inRedcolor == true)
                            {
                                sb.Append("</span>");
                                inRedcolor = false;
                            }
                        }

                        // The underline is closed after the red span is handled, on the first
                        // token that lacks the modified bit.
                        if (textSetModified == false)
                        {
                            if (inUnderline)
                            {
                                sb.Append("</u>");
                                inUnderline = false;
                            }
                        }

                        //
                        // Token string
                        //
                        if (t.tokenType == Token.Word || t.tokenType == Token.Number)
                        {
                            sb.Append(t.str);
                        }
                        else
                        {
                            // Non-word tokens carry a single character. The four HTML-special
                            // characters are written as entities, and a '\0' character writes
                            // nothing.
                            if (t.chr.Equals('&'))
                            {
                                sb.Append("&amp;");
                            }
                            else if (t.chr.Equals('<'))
                            {
                                sb.Append("&lt;");
                            }
                            else if (t.chr.Equals('>'))
                            {
                                sb.Append("&gt;");
                            }
                            else if (t.chr.Equals('\"'))
                            {
                                sb.Append("&quot;");
                            }
                            else if (!t.chr.Equals('\0'))
                            {
                                sb.Append(t.chr);
                            }
                        }


                        //
                        // Add non-breaking space for justification
                        // 
                        if (t.isSpaced)
                        {
                            sb.Append("&nbsp;");
                        }
                        if (t.carryReturn)
                        {
                            // A carryReturn token ends the line with a br, so line breaks inside a
                            // sentence survive in the HTML.
                            sb.Append("<br />\n");
                        }
                    }

                    //
                    // Adjust tags
                    //
                    if (inRedcolor)
                    {
                        // Tags still open after the sentence's last token are closed here, so the
                        // formatting and the anchor do not run into the next sentence.
                        sb.Append("</span>");
                    }
                    if (inUnderline)
                    {
                        sb.Append("</u>");
                    }

                    if (similar != null)
                    {
                        sb.Append("</a>");
                    }
                }
            }

            // Wrappers still open after the last sentence are closed here so the fragment ends
            // balanced. A document that ends inside its first heading run closes it as h1.
            if (isHeading)
            {
                if (!hasH1)
                    sb.Append("</h1>\n");
                else
                    sb.Append("</h2>\n");
            }

            if (isQuotation)
            {
                sb.Append("</i>");
            }

            if (isReference)
            {
                sb.Append("</span>");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Create HTML report with java script
        /// </summary>
        /// <returns>HTML</returns>
        public override string ToString()
        {
            // Sentence IDs start at 1 in each document independently and are stored on the
            // sentences themselves. Any earlier SenID values are overwritten.
            int id = 1;
            //
            // Assing SenId to sentences
            //
            foreach (Sentence sen in m_par.sentences)
            {
                sen.SenID = id;
                ++id;
            }

            id = 1;
            foreach (Sentence sen in m_orig.sentences)
            {
                sen.SenID = id;
                ++id;
            }

            // The evaluated side is rendered with focusedOnOrig false and the compared side with
            // true, which flips the anchor prefixes and the target container.
            string parHtml = CreateHtmlPart(m_par, false);
            string origHtml = CreateHtmlPart(m_orig, true);

            StringBuilder sb = new StringBuilder("<!doctype html>\n<html><head>\n");
            sb.Append("<meta http-equiv=\"content-type\" content=\"text/html;charset=utf-8\" />");
            sb.Append("<style>\n");
            sb.Append("    div { word-break:normal; word-wrap:break-word; overflow-wrap: break-word; }\n");
            sb.Append("    a { text-decoration:none; color:black; }\n");
            sb.Append("</style>\n");
            sb.Append("<script type=\"text/javascript\">\n");
            // Writes the pair function used by the anchors. It clears the yellow background of the
            // previously highlighted pair, then scrolls the container so the target sits 10 pixels
            // below its top. Finally it highlights both sentences and remembers them for the next
            // call.
            foreach (string line in m_jscript)
            {
                sb.Append(line);
            }
            sb.Append("</script>\n");

            sb.Append("</head>\n");

            // ResultFmt2 receives three arguments in order: the evaluated document's word count,
            // then the compared document's common word count and percentage.
            String formattedResult = string.Format(Properties.Resources.ResultFmt2, m_par.Words, m_orig.CommonWords, m_orig.Percentage);

            sb.Append("<p style=\"text-align:center\">");
            sb.Append(formattedResult);
            sb.Append("</p>\n");

            sb.Append("<body><table align=\"center\" width=\"100%\" cellPadding=\"8px\">\n");
            sb.Append("<tr valign=\"top\"><th style=\"width:50%;min-width:400px\">");
            sb.Append(Properties.Resources.EvaluatedDoc);
            sb.Append("&nbsp;(");
            sb.Append(Properties.Resources.Similarity);
            sb.Append("&nbsp;");
            sb.Append(m_orig.Similarity);
            sb.Append(")");
            // For a manually compared pair, a note is appended to the left header and an underline
            // prompt to the right header.
            if (m_orig.IsManuallyCompared)
            {
                sb.Append(Properties.Resources.ManuallyCompared);
            }
            sb.Append("</th>");
            sb.Append("<th style=\"width:50%;min-width:400px\">");
            sb.Append(Properties.Resources.ComparedDoc);
            if (m_orig.IsManuallyCompared)
            {
                sb.Append(Properties.Resources.UnderlinePrompt);
            }
            sb.Append("</th>");
            sb.Append("</tr>\n");
            sb.Append("<tr valign=\"top\">\n");
            sb.Append("<td style=\"width:50%;min-width:400px;min-height:500px\">\n");
            // These div ids must match containerName in CreateHtmlPart, which pair() scrolls.
            sb.Append("<div id=\"par_div\" style=\"width:100%; height: 100%; overflow:auto\">\n");
            sb.Append(parHtml);
            sb.Append("</div></td>\n");

            sb.Append("<td style=\"width:50%;min-width:400px;min-height:500px\">\n");
            sb.Append("<div id=\"orig_div\" style=\"width:100%; height: 100%; overflow:auto\">\n");
            sb.Append(origHtml);
            sb.Append("</div></td>\n");

            sb.Append("</tr></table></body></html>\n");
            return sb.ToString();
        }

        //
        // For HTML report.
        // These lines are script by javascript to highlight corresponding sentence.
        //
        static readonly string[] m_jscript =
        {
            "var last_from = 'undefined';\n",
            "var last_to = 'undefined';\n",
            "function pair(from, to, container) {\n",
            "    if (last_from != 'undefined')\n",
            "         document.getElementById(last_from).style.background = '';\n\n",
            "    if (last_to != 'undefined')\n",
            "         document.getElementById(last_to).style.background = '';\n\n",
            "    var ypos = document.getElementById(to).offsetTop;\n",
            "    document.getElementById(container).scrollTop = ypos - 10;\n\n",
            "    document.getElementById(from).style.background = 'yellow';\n",
            "    document.getElementById(to).style.background = 'yellow';\n",
            "    last_from = from;\n",
            "    last_to = to;\n",
            "}\n"
        };
    }
}
