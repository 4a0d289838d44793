using System;
using System.Collections.Generic;

namespace iTextSimilarity
{
    /// <summary>
    /// One unit of text: a word, a number, a symbol or a single non-English character. Bit n of
    /// commonFlag and modifiedFlag belongs to compared-document slot n.
    /// </summary>
    public sealed class Token
    {
        public static int Null = 0;
        public static int Word = 1;
        public static int Number = 2;
        public static int Symbol = 3;
        public static int NonEngChar = 4;

        public int tokenType = Null;
        public string str;
        public char chr = '\0';
        public bool isSpaced;
        public bool carryReturn;
        public bool isOpenQuotation;
        public bool isCloseQuotation;
        public ulong commonFlag;
        public ulong commonFlagBak;
        public ulong modifiedFlag;
        public bool isAdded;
        public bool isDeleted;
        public object visualObj;
        public Token duplicateOf;

        /// <summary>
        /// Copies the content and layout; the comparison flags are left to the caller.
        /// </summary>
        public Token Duplicate()
        {
            var tok = new Token();
            tok.tokenType = this.tokenType;
            tok.str = this.str;
            tok.chr = this.chr;
            tok.isSpaced = this.isSpaced;
            tok.carryReturn = this.carryReturn;
            tok.isOpenQuotation = this.isOpenQuotation;
            tok.isCloseQuotation = this.isCloseQuotation;
            tok.duplicateOf = this;
            return tok;
        }

        /// <summary>
        /// Words and numbers are equal by text, words ignoring case; other tokens by character.
        /// </summary>
        public override bool Equals(object obj)
        {
            Token other = obj as Token;
            if (other == null || other.tokenType != this.tokenType) return false;
            if (this.tokenType == Word || this.tokenType == Number)
            {
                return string.Compare(this.str, other.str, this.tokenType == Word) == 0;
            }
            return this.chr == other.chr;
        }

        public override int GetHashCode()
        {
            if (this.tokenType == Word || this.tokenType == Number)
            {
                return StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.str ?? string.Empty);
            }
            return this.tokenType ^ this.chr.GetHashCode();
        }

        /// <summary>
        /// Counts the word, number and non-English-character tokens shared with slot index.
        /// </summary>
        public static int CountCommonWords(List<Token> tokens, int index)
        {
            ulong mask = ((ulong)1) << index;
            int counter = 0;
            foreach (var tok in tokens)
            {
                if (tok.tokenType == Word || tok.tokenType == Number || tok.tokenType == NonEngChar)
                {
                    if ((tok.commonFlag & mask) != 0) ++counter;
                }
            }
            return counter;
        }
    }
}
