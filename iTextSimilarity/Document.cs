/*
 * Holds one text as an ordered list of sentences, each carrying its tokens, plus a SimHash built
 * from the whole token list. The text and token constructors tokenize if needed, hash, then
 * segment. The parameterless one leaves sentences empty for a loader such as
 * DocumentLoaderPdf.LoadFile to fill with AddRange. Comparison state is kept per token as 64-bit
 * masks, commonFlag and modifiedFlag, where bit N belongs to compared document index N. Each
 * sentence also keeps similarTo and SES slots for that index. The counting methods share one
 * filter: skip ignored sentences, skip quotations and references when the options say so, and
 * count only Word, Number and NonEngChar tokens.
 */
using System.Collections.Generic;
using System.Text;
namespace iTextSimilarity
{
    public class Document
    {
        /// <summary>
        /// Leaves simHash null; only sentences is ready, as an empty list.
        /// </summary>
        public Document()
        {
            sentences = new List<Sentence>();
        }
        public Document(string text)
        {
            // Tokenizing once and passing the same list to both SimHash and the segmenter means
            // the hash and the sentences describe the same tokens.
            List<Token> tokens = TokenSerializer.Tokenize(text);
            simHash = new SimHash(tokens);
            sentences = SentenceSegmenter.Segment(tokens);
        }
        public Document(List<Token> tokens)
        {
            simHash = new SimHash(tokens);
            sentences = SentenceSegmenter.Segment(tokens);
        }
        /// <summary>
        /// Returns the first heading sentence in full, with line breaks turned into spaces. With no
        /// heading, or a heading whose text is empty, it falls back to the first sentence, cut to
        /// 80 characters plus "...". A 100-character first sentence therefore yields 83 characters.
        /// A document with no sentences gives an empty string.
        /// </summary>
        public string FindTitle()
        {
            string title = string.Empty;
            foreach (Sentence s in sentences)
            {
                if (s.isHeading)
                {
                    title = s.ToString().Replace('\n', ' ');
                    break;
                }
            }
            if (string.IsNullOrEmpty(title) && sentences.Count > 0)
            {
                title = sentences[0].ToString().Replace('\n', ' ');
                if (title.Length > 80)
                {
                    title = title.Substring(0, 80) + "...";
                }
            }
            return title;
        }
        /// <summary>
        /// Resets everything recorded against compared document index: that bit in every token's
        /// commonFlag, and the similarTo and SES slots at index in every sentence.
        /// </summary>
        public void ClearCommonFlags(int index)
        {
            // Index 0 gives mask 1 and index 3 gives 8. The complement then clears just that bit,
            // leaving the flags for other compared documents intact. Only indexes 0 to 63 select
            // distinct bits of the 64-bit mask.
            ulong mask = 1;
            if (index != 0)
            {
                mask = ((ulong)1) << index;
            }
            ulong bitMask = ~mask;
            foreach (Sentence s in sentences)
            {
                foreach (Token t in s.tokens)
                {
                    t.commonFlag &= bitMask;
                }
                s.similarTo[index] = null;
                s.SES[index] = null;
                // copiedby is cleared for every sentence whatever the index, so it does not
                // survive a reset of any single comparison.
                s.copiedby = null;
            }
        }
        /// <summary>
        /// Same bit arithmetic as ClearCommonFlags, but touches only modifiedFlag and leaves the
        /// sentence slots alone.
        /// </summary>
        public void ClearModifiedFlags(int index)
        {
            ulong mask = 1;
            if (index != 0)
            {
                mask = ((ulong)1) << index;
            }
            ulong bitMask = ~mask;
            foreach (Sentence s in sentences)
            {
                foreach (Token t in s.tokens)
                {
                    t.modifiedFlag &= bitMask;
                }
            }
        }
        /// <summary>
        /// Clears SES slots 0 to 63 in every sentence, one per bit index the flag masks can hold,
        /// without touching token flags or similarTo.
        /// </summary>
        public void DiscardAllSES()
        {
            foreach (Sentence s in sentences)
            {
                for (int i = 0; i < 64; ++i)
                {
                    s.SES[i] = null;
                }
            }
        }
        /// <summary>
        /// Counts Word, Number and NonEngChar tokens in sentences that pass the filter; other token
        /// types add nothing.
        /// </summary>
        public int CountWords(EvaluationOptions opts)
        {
            int counter = 0;
            foreach (Sentence s in sentences)
            {
                if (s.isIgnored)
                {
                    continue;
                }
                if (opts.IgnoreQuotation)
                {
                    if (s.isQuotation)
                    {
                        continue;
                    }
                }
                if (opts.IgnoreReference)
                {
                    if (s.isReference)
                    {
                        continue;
                    }
                }
                foreach (Token t in s.tokens)
                {
                    if (t.tokenType == Token.Word || t.tokenType == Token.Number || t.tokenType == Token.NonEngChar)
                    {
                        ++counter;
                    }
                }
            }
            return counter;
        }
        /// <summary>
        /// Counts the same tokens as CountWords, but only those whose commonFlag has the bit for
        /// index set. The result therefore never exceeds CountWords with the same options. For
        /// index 2 the test is commonFlag &amp; 4.
        /// </summary>
        public int CountCommonWords(EvaluationOptions opts, int index)
        {
            int counter = 0;
            ulong mask = 1;
            if (index != 0)
            {
                mask = ((ulong)1) << index;
            }
            foreach (Sentence s in sentences)
            {
                if (s.isIgnored)
                {
                    continue;
                }
                if (opts.IgnoreQuotation)
                {
                    if (s.isQuotation)
                    {
                        continue;
                    }
                }
                if (opts.IgnoreReference)
                {
                    if (s.isReference)
                    {
                        continue;
                    }
                }
                foreach (Token t in s.tokens)
                {
                    if (t.tokenType == Token.Word || t.tokenType == Token.Number || t.tokenType == Token.NonEngChar)
                    {
                        if ((t.commonFlag & mask) != 0)
                        {
                            ++counter;
                        }
                    }
                }
            }
            return counter;
        }
        /// <summary>
        /// Counts filtered tokens marked common for at least one index. Any set bit qualifies, so a
        /// token flagged for indexes 1 and 5 (commonFlag 34) is counted once, not twice.
        /// </summary>
        public int CountTotalCommonWords(EvaluationOptions opts)
        {
            int counter = 0;
            foreach (Sentence s in sentences)
            {
                if (s.isIgnored)
                {
                    continue;
                }
                if (opts.IgnoreQuotation)
                {
                    if (s.isQuotation)
                    {
                        continue;
                    }
                }
                if (opts.IgnoreReference)
                {
                    if (s.isReference)
                    {
                        continue;
                    }
                }
                foreach (Token t in s.tokens)
                {
                    if (t.tokenType == Token.Word || t.tokenType == Token.Number || t.tokenType == Token.NonEngChar)
                    {
                        if (t.commonFlag != 0)
                        {
                            ++counter;
                        }
                    }
                }
            }
            return counter;
        }
        /// <summary>
        /// Rebuilds plain text from tokens. Words and numbers use their string, and other tokens
        /// their single character unless it is NUL. A space or newline follows where the token
        /// records one. Sentences are joined with nothing extra, so all spacing comes from the
        /// token flags.
        /// </summary>
        public override string ToString()
        {
            StringBuilder origTxt = new StringBuilder();
            foreach (Sentence s in sentences)
            {
                if (s.tokens.Count > 0)
                {
                    foreach (Token t in s.tokens)
                    {
                        if (t.tokenType == Token.Word || t.tokenType == Token.Number)
                        {
                            origTxt.Append(t.str);
                        }
                        else if (!t.chr.Equals('\u0000'))
                        {
                            origTxt.Append(t.chr);
                        }
                        if (t.isSpaced)
                        {
                            origTxt.Append(' ');
                        }
                        if (t.carryReturn)
                        {
                            origTxt.Append('\n');
                        }
                    }
                }
            }
            return origTxt.ToString();
        }
        /// <summary>
        /// Renders the sentences as a standalone HTML page. The first run of heading sentences
        /// becomes h1 and every later run h2. Quotation runs are wrapped in i, and reference runs
        /// in a dark gray span. Booleans track which tags are open, so each tag is opened once per
        /// run and closed when the run ends.
        /// </summary>
        public string ToHtml()
        {
            bool isHeading = false;
            bool isHeading2 = false;
            bool isQuotation = false;
            bool isReference = false;
            StringBuilder htmlTxt = new StringBuilder("<!doctype html>\n<html><head>\n");

            htmlTxt.Append("<meta http-equiv=\"content-type\" content=\"text/html;charset=utf-8\" />");
            htmlTxt.Append("<style> div { word-break:break-all; word-wrap: break-word; } </style>\n");
            htmlTxt.Append("</head>\n");
            // ondragover cancels the default drag-over handling, so the page does not accept
            // dropped content.
            htmlTxt.Append("<body ondragover='window.event.returnValue=false;'><div style='width:100%'>\n");

            foreach (Sentence s in sentences)
            {
                if (s.isHeading)
                {
                    if (!isHeading)
                    {
                        // Open quotation and reference tags are closed before the heading tag
                        // opens, so those tags are not left spanning the heading boundary.
                        if(isQuotation)
                        {
                            htmlTxt.Append("</i>");
                            isQuotation = false;
                        }
                        if (isReference)
                        {
                            htmlTxt.Append("</span>");
                            isReference = false;
                        }

                        if (!isHeading2)
                        {
                            htmlTxt.Append("<h1>");
                        }
                        else
                        {
                            htmlTxt.Append("<h2>");
                        }
                        isHeading = true;
                    }
                }
                if(!s.isHeading)
                {
                    if(isHeading)
                    {
                        if(isQuotation)
                        {
                            htmlTxt.Append("</i>");
                            isQuotation = false;
                        }
                        if(isReference)
                        {
                            htmlTxt.Append("</span>");
                            isReference = false;
                        }

                        // isHeading2 flips once, after the first heading closes, which is why only
                        // the first heading run can be h1.
                        if (!isHeading2)
                        {
                            htmlTxt.Append("</h1>");
                            isHeading2 = true;
                        }
                        else
                        {
                            htmlTxt.Append("</h2>");
                        }
                        isHeading = false;
                    }
                }

                if (s.isQuotation && !isQuotation)
                {
                    htmlTxt.Append("<i>");
                    isQuotation = true;
                }
                if (!s.isQuotation)
                {
                    if (isQuotation)
                    {
                        htmlTxt.Append("</i>");
                        isQuotation = false;
                    }
                }
                if (s.isReference && !isReference)
                {
                    htmlTxt.Append("<span style='color:darkgray'>");
                    isReference = true;
                }
                if (!s.isReference)
                {
                    if (isReference)
                    {
                        htmlTxt.Append("</span>");
                        isReference = false;
                    }
                }
                if (s.tokens.Count > 0)
                {
                    foreach (Token t in s.tokens)
                    {
                        // Word and number strings are appended without escaping; only
                        // single-character tokens are checked for &, <, > and ".
                        if (t.tokenType == Token.Word || t.tokenType == Token.Number)
                        {
                            htmlTxt.Append(t.str);
                        }
                        else if (t.chr.Equals('&'))
                        {
                            htmlTxt.Append("&amp;");
                        }
                        else if (t.chr.Equals('<'))
                        {
                            htmlTxt.Append("&lt;");
                        }
                        else if (t.chr.Equals('>'))
                        {
                            htmlTxt.Append("&gt;");
                        }
                        else if (t.chr.Equals('"'))
                        {
                            htmlTxt.Append("&quot;");
                        }
                        else if (!t.chr.Equals('\u0000'))
                        {
                            htmlTxt.Append(t.chr);
                        }
                        if (t.isSpaced)
                        {
                            // &nbsp; keeps the token spacing; with word-break:break-all in the
                            // style, long lines can still wrap.
                            htmlTxt.Append("&nbsp;");
                        }
                        if (t.carryReturn)
                        {
                            htmlTxt.Append("<br />\n");
                        }
                    }
                }
            }
            // Closes whatever is still open after the last sentence, so a document ending inside a
            // quotation, reference or heading still gets closing tags.
            if (isQuotation)
            {
                htmlTxt.Append("</i>");
            }
            if (isReference)
            {
                htmlTxt.Append("</span>");
            }
            if (isHeading)
            {
                if (!isHeading2)
                {
                    htmlTxt.Append("</h1>\n");
                }
                else
                {
                    htmlTxt.Append("</h2>\n");
                }
            }
            htmlTxt.Append("</div></body></html>");
            return htmlTxt.ToString();
        }

        public long docID;
        public List<Sentence> sentences;
        public SimHash simHash;
    }
}
