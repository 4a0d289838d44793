/*
 * Holds sentences of tokens and splits a token stream into them. Sentence keeps the tokens with
 * layout and classification flags, and per-comparison results in 64-slot arrays indexed by the
 * comparison number. It can also render itself as plain text or HTML and make copies.
 * SentenceSegmenter builds sentences either at end-of-sentence punctuation, while tracking
 * quotation state across sentence boundaries, or at line breaks. Both splitters put the caller's
 * Token objects into the sentences without copying them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace iTextSimilarity
{
    public sealed class Sentence
    {
        public bool isHeading;
        public bool isQuotation;
        public bool isReference;
        public List<Token> tokens = new List<Token>();
        public bool isSpaced;
        public bool carryReturn;
        public bool isIgnored;
        public SimHash simHash;
        /// <summary>
        /// Per-run skip status recomputed by SimilarityEvaluator from isIgnored and the quotation
        /// and reference options.
        /// </summary>
        public bool isTemplyIgnored;
        public Sentence copiedby;
        /// <summary>
        /// Indexed by comparison number; each slot holds the matched original sentence or null.
        /// </summary>
        public Sentence[] similarTo = new Sentence[64];
        public List<Token>[] SES = new List<Token>[64];
        public long SenID;
        public object visualObj;
        public Sentence duplicateOf;

        /// <summary>
        /// Tokens are copied one by one. The comparison flags are copied only when duplicateFlags
        /// is true. simHash, similarTo, SES, SenID, visualObj and copiedby are not copied, and
        /// duplicateOf links back to the source.
        /// </summary>
        public Sentence Duplicate(bool duplicateFlags)
        {
            var sentence = new Sentence();
            sentence.isHeading = this.isHeading;
            sentence.isQuotation = this.isQuotation;
            sentence.isReference = this.isReference;
            sentence.isSpaced = this.isSpaced;
            sentence.carryReturn = this.carryReturn;
            sentence.isIgnored = this.isIgnored;
            foreach (var item in this.tokens)
            {
                var tok = item.Duplicate();
                if (duplicateFlags)
                {
                    tok.commonFlag = item.commonFlag;
                    tok.commonFlagBak = item.commonFlagBak;
                    tok.modifiedFlag = item.modifiedFlag;
                }
                sentence.tokens.Add(tok);
            }
            sentence.duplicateOf = this;
            return sentence;
        }

        /// <summary>
        /// Words and numbers contribute str; other tokens contribute chr unless it is '\0'. Each is
        /// followed by a space or newline if the token is flagged.
        /// </summary>
        public override string ToString()
        {
            StringBuilder build = new StringBuilder();
            if (this.tokens.Count > 0)
            {
                foreach (var tok in this.tokens)
                {
                    if (tok.tokenType == Token.Word || tok.tokenType == Token.Number)
                    {
                        build.Append(tok.str);
                    }
                    else if (!tok.chr.Equals('\0'))
                    {
                        build.Append(tok.chr);
                    }
                    if (tok.isSpaced) build.Append(' ');
                    if (tok.carryReturn) build.Append('\n');
                }
            }
            return build.ToString();
        }

        /// <summary>
        /// Word and Number text goes in as stored; single-character tokens have &amp;, &lt;, &gt;
        /// and " replaced by entities, and spacing and line breaks become &amp;nbsp; and &lt;br
        /// /&gt;.
        /// </summary>
        public string ToHtml()
        {
            StringBuilder build = new StringBuilder();
            if (this.tokens.Count > 0)
            {
                foreach (Token tok in this.tokens)
                {
                    if (tok.tokenType == Token.Word || tok.tokenType == Token.Number)
                    {
                        build.Append(tok.str);
                    }
                    else if (tok.chr.Equals('&'))
                    {
                        build.Append("&amp;");
                    }
                    else if (tok.chr.Equals('<'))
                    {
                        build.Append("&lt;");
                    }
                    else if (tok.chr.Equals('>'))
                    {
                        build.Append("&gt;");
                    }
                    else if (tok.chr.Equals('\"'))
                    {
                        build.Append("&quot;");
                    }
                    else if (!tok.chr.Equals('\0'))
                    {
                        build.Append(tok.chr);
                    }
                    if (tok.isSpaced) build.Append("&nbsp;");
                    if (tok.carryReturn) build.Append("<br />");
                }
            }
            return build.ToString();
        }
    }

    public sealed class SentenceSegmenter
    {
        /// <summary>
        /// ASCII and full-width sentence enders; the full-width comma also ends a sentence.
        /// </summary>
        private static readonly char[] m_eosChars = new char[]
        {
            '.', '?', '!', '，', '。', '？', '！'
        };

        public static List<Sentence> Segment(List<Token> tokens)
        {
            Sentence sentence = new Sentence();
            List<Sentence> sentences = new List<Sentence>();
            // A blank token stands in as the previous token for the first comparison.
            Token lastTok = new Token();
            bool isQuotation = false;

            int N = tokens.Count;
            int M = N - 1;

            for (int i = 0; i < N; i++)
            {
                // this token:
                Token thisTok = tokens[i];
                // The open flag marks the current sentence and sets the carried state that later
                // sentences inherit until a closing quote.
                if (thisTok.isOpenQuotation)
                {
                    sentence.isQuotation = true;
                    isQuotation = true;
                }
                if (thisTok.isCloseQuotation)
                {
                    // A closing quote on the very last token does not clear the flag, so a final
                    // quoted sentence stays marked.
                    if (i < M) sentence.isQuotation = false;
                    isQuotation = false;
                }
                sentence.tokens.Add(thisTok);
                // The sentence's spacing and line-break flags always mirror its latest token.
                sentence.isSpaced = thisTok.isSpaced;
                sentence.carryReturn = thisTok.carryReturn;

                // judge by good sentence flag:
                bool isGoodSentence = false;

                if (thisTok.tokenType == Token.Symbol)
                {
                    foreach (char ch in m_eosChars)
                    {
                        if (thisTok.chr.Equals(ch))
                        {
                            isGoodSentence = true;
                            break;
                        }
                    }

                    // An ASCII ',' after a CJK character also ends a sentence, as the full-width
                    // comma does.
                    if (lastTok.tokenType == Token.NonEngChar && thisTok.chr.Equals(','))
                    {
                        isGoodSentence = true;
                    }
                }

                if (isGoodSentence)
                {
                    // judge by bad sentence flag:
                    bool isBadSentence = false;

                    // A sentence ender followed by '.', '?' or '!' does not split, so "Wait..."
                    // ends only at the last dot.
                    if (i != M)
                    {
                        // next token:
                        Token nextTok = tokens[i + 1];
                        if (nextTok.tokenType == Token.Symbol)
                        {
                            if (nextTok.chr.Equals('.'))
                            {
                                isBadSentence = true;
                            }
                            else if (nextTok.chr.Equals('?'))
                            {
                                isBadSentence = true;
                            }
                            else if (nextTok.chr.Equals('!'))
                            {
                                isBadSentence = true;
                            }
                        }
                    }

                    if (!isBadSentence)
                    {
                        sentences.Add(sentence);
                        sentence = new Sentence();
                        // The new sentence starts with the quotation state, so text inside an open
                        // quote is marked.
                        sentence.isQuotation = isQuotation;
                    }
                }
                lastTok = thisTok;
            }

            if (sentence.tokens.Count > 0) sentences.Add(sentence);
            if (sentences.Count > 0)
            {
                Sentence lastSentence = sentences[sentences.Count - 1];
                // The last sentence and its final token are forced to end with a line break; this
                // changes the caller's Token.
                lastSentence.carryReturn = true;
                int N1 = lastSentence.tokens.Count;
                if (N1 > 0) lastSentence.tokens[N1 - 1].carryReturn = true;
            }
            return sentences;
        }

        /// <summary>
        /// Ends a sentence after each token with carryReturn; quotation flags are not set here.
        /// </summary>
        public static List<Sentence> SegmentByReturn(List<Token> tokens)
        {
            Sentence sentence = new Sentence();
            List<Sentence> sentences = new List<Sentence>();

            foreach (Token tok in tokens)
            {
                sentence.tokens.Add(tok);
                sentence.isSpaced = tok.isSpaced;
                if (tok.carryReturn)
                {
                    sentence.carryReturn = true;
                    sentences.Add(sentence);
                    sentence = new Sentence();
                }
            }

            if (sentence.tokens.Count > 0) sentences.Add(sentence);

            return sentences;
        }
    }
}
