/*
 * Splits raw text into a flat list of Word, Number, Symbol and NonEngChar tokens with a single
 * left-to-right scan. Letters and digits build up in a buffer whose type is fixed by its first
 * character. Some punctuation is kept inside that buffer depending on the next character, which
 * keeps abbreviations, decimals, hyphenated words, e-mail-like strings and URLs whole. Whitespace,
 * most punctuation and uncased letters such as CJK ideographs end the buffer. Whitespace is not
 * emitted as tokens but recorded on the previous token as isSpaced or carryReturn.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace iTextSimilarity
{
    public sealed class TokenSerializer
    {
        /// <summary>
        /// Compared case-insensitively against the buffer before a '.', so "Mr." and "vs." stay one
        /// Word token.
        /// </summary>
        private static readonly string[] m_abbreviations = new string[]
        {
            "Mr", "Mrs", "Dr", "Fig", "No", "Rd", "ex", "i.e", "e.g", "R.O.C", "vs"
        };

        /// <summary>
        /// Characters matched by no branch below (for example currency signs) are skipped without
        /// ending the buffer, so "a$b" yields the single Word "ab".
        /// </summary>
        public static List<Token> Tokenize(string s)
        {
            List<Token> tokens = new List<Token>();
            int N = s.Length;
            int M = N - 1;
            StringBuilder word = new StringBuilder();
            // Set only when the buffer starts: a buffer starting with a letter stays a Word even
            // if digits follow, and one starting with a digit stays a Number even if letters
            // follow.
            bool bNewEnglish = false;
            bool bNewNumber = false;

            for (int i = 0; i < N; i++)
            {
                char c = s[i];

                if (char.IsWhiteSpace(c) || char.IsControl(c))
                {
                    if (word.Length > 0)
                    {
                        var tok = new Token();
                        tok.str = word.ToString();
                        if (bNewEnglish)
                        {
                            tok.tokenType = Token.Word;
                            tokens.Add(tok);
                        }
                        else if (bNewNumber)
                        {
                            tok.tokenType = Token.Number;
                            tokens.Add(tok);
                        }
                        word.Clear();
                    }
                    bNewEnglish = false;
                    bNewNumber = false;

                    // Both "\r" and "\n" set carryReturn, so "\r\n" marks the same token twice.
                    // Other whitespace sets isSpaced; with no previous token, nothing is recorded.
                    if (c.Equals('\r') || c.Equals('\n'))
                    {
                        if (tokens.Count > 0) tokens[tokens.Count - 1].carryReturn = true;
                    }
                    else
                    {
                        if (tokens.Count > 0) tokens[tokens.Count - 1].isSpaced = true;
                    }
                }
                else if (char.IsPunctuation(c) && !c.Equals('*'))
                {
                    Token tok;
                    bool bSymbol = true;
                    char nextChar = '\0';
                    // At the end of the string nextChar stays '\0', which is neither a letter, a
                    // digit nor whitespace.
                    if (i < M) nextChar = s[i + 1];
                    if (c.Equals('.') || c.Equals(','))
                    {
                        // Keeps separators inside numbers, e.g. "3.14" and "1,000"; a '.' or ','
                        // followed by whitespace becomes a Symbol.
                        if (bNewNumber && !char.IsWhiteSpace(nextChar))
                        {
                            word.Append(c);
                            bSymbol = false;
                        }
                        if (c.Equals('.'))
                        {
                            if (bNewEnglish)
                            {
                                // A letter right after the dot joins it to the word, e.g. "e.g";
                                // otherwise the dot is kept only when the buffer is a listed
                                // abbreviation.
                                if (char.IsLetter(nextChar))
                                {
                                    word.Append(c);
                                    bSymbol = false;
                                }
                                else
                                {
                                    // Trace "i.e. x": at the first '.' the next char is 'e', so
                                    // the dot is appended; at the second, the buffer "i.e" matches
                                    // an abbreviation, so the Word is "i.e.".
                                    string w = word.ToString();
                                    foreach (var item in m_abbreviations)
                                    {
                                        if (string.Compare(w, item, true) == 0)
                                        {
                                            word.Append(c);
                                            bSymbol = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (c.Equals('-'))
                    {
                        // Any hyphen inside an English word is kept ("well-known"). Inside a
                        // number it is kept only before a digit ("2020-01").
                        if (bNewEnglish)
                        {
                            word.Append(c);
                            bSymbol = false;
                        }
                        else if (bNewNumber && char.IsDigit(nextChar))
                        {
                            word.Append(c);
                            bSymbol = false;
                        }
                        else if (word.Length == 0 && char.IsDigit(nextChar))
                        {
                            word.Append(c);
                            bNewNumber = true;
                            bSymbol = false;
                        }
                    }
                    else if (c.Equals('@'))
                    {
                        if (bNewEnglish && !char.IsWhiteSpace(nextChar))
                        {
                            word.Append(c);
                            bSymbol = false;
                        }
                    }
                    else if (c.Equals(':') || c.Equals('\'') || c.Equals('’') || c.Equals('\"'))
                    {
                        // In a number, ':', quotes and apostrophes are kept only before a digit,
                        // e.g. "10:30".
                        if (bNewNumber)
                        {
                            if (char.IsDigit(nextChar))
                            {
                                word.Append(c);
                                bSymbol = false;
                            }
                        }
                        else if (c.Equals('\'') || c.Equals('’'))
                        {
                            // Handles contractions such as "don't", where a letter follows the
                            // apostrophe.
                            if (word.Length > 0)
                            {
                                if (char.IsLetter(nextChar))
                                {
                                    word.Append(c);
                                    bSymbol = false;
                                }
                            }
                        }
                        else if (c.Equals(':'))
                        {
                            // Appends the colon only after a scheme word, so "http:" becomes a
                            // prefix that the next branch tests.
                            string tmp = word.ToString().ToLower();
                            if (tmp.Equals("https") || tmp.Equals("http") || tmp.Equals("mailto"))
                            {
                                word.Append(c);
                                bSymbol = false;
                            }
                        }
                    }
                    else if (c.Equals('/') || c.Equals('%') || c.Equals('?') || c.Equals('&'))
                    {
                        string tmp = word.ToString().ToLower();
                        // Only buffers starting "http:" or "https:" take '/', '%', '?' and '&', so
                        // a URL's path and query stay in one Word.
                        if (tmp.StartsWith("https:") || tmp.StartsWith("http:"))
                        {
                            word.Append(c);
                            bSymbol = false;
                        }
                    }

                    // Any punctuation not absorbed above ends the buffer and becomes its own
                    // one-character Symbol token.
                    if (bSymbol)
                    {
                        if (word.Length > 0)
                        {
                            tok = new Token();
                            tok.str = word.ToString();
                            if (bNewEnglish)
                            {
                                tok.tokenType = Token.Word;
                                tokens.Add(tok);
                            }
                            else if (bNewNumber)
                            {
                                tok.tokenType = Token.Number;
                                tokens.Add(tok);
                            }
                            word.Clear();
                        }

                        tok = new Token();
                        tok.tokenType = Token.Symbol;
                        tok.chr = c;
                        tokens.Add(tok);

                        // Only these CJK and curly double quotes set the quotation flags that
                        // SentenceSegmenter reads; the ASCII '"' does not.
                        if (c.Equals('「') || c.Equals('“') || c.Equals('〝'))
                        {
                            tok.isOpenQuotation = true;
                        }
                        if (c.Equals('」') || c.Equals('”') || c.Equals('〞'))
                        {
                            tok.isCloseQuotation = true;
                        }

                        bNewEnglish = false;
                        bNewNumber = false;
                    }
                }
                else if (char.IsLetter(c))
                {
                    // Cased letters (Latin and others with upper and lower forms) build words;
                    // uncased letters such as CJK ideographs each become a separate NonEngChar
                    // token after the buffer is flushed.
                    if (char.IsLower(c) || char.IsUpper(c))
                    {
                        if (word.Length == 0) bNewEnglish = true;
                        word.Append(c);
                    }
                    else
                    {
                        if (word.Length > 0)
                        {
                            var tok = new Token();
                            tok.str = word.ToString();
                            if (bNewEnglish)
                            {
                                tok.tokenType = Token.Word;
                                tokens.Add(tok);
                            }
                            else if (bNewNumber)
                            {
                                tok.tokenType = Token.Number;
                                tokens.Add(tok);
                            }
                            word.Clear();
                        }

                        Token cjkTok = new Token();
                        cjkTok.tokenType = Token.NonEngChar;
                        cjkTok.chr = c;
                        tokens.Add(cjkTok);
                        bNewEnglish = false;
                        bNewNumber = false;
                    }
                }
                else if (char.IsDigit(c))
                {
                    if (word.Length == 0) bNewNumber = true;
                    word.Append(c);
                }
                else if (c.Equals('+') || c.Equals('=') || c.Equals('*'))
                {
                    if (word.Length > 0)
                    {
                        word.Append(c);
                    }
                    else
                    {
                        Token tok = new Token();
                        tok.tokenType = Token.Symbol;
                        tok.chr = c;
                        tokens.Add(tok);
                    }
                }
            }
            // Flushes whatever is still buffered when the input ends without whitespace or a
            // delimiter.
            if (word.Length > 0)
            {
                var tok = new Token();
                tok.str = word.ToString();
                if (bNewEnglish)
                {
                    tok.tokenType = Token.Word;
                    tokens.Add(tok);
                }
                else if (bNewNumber)
                {
                    tok.tokenType = Token.Number;
                    tokens.Add(tok);
                }
            }
            return tokens;
        }
    }
}
