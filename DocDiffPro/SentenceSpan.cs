/*
 * Builds a WPF Span showing one Sentence, with one Run per token. The constructor styles the span
 * from the sentence's heading, quotation and reference flags, then fills it with Runs. It links
 * the sentence and each token back to their visual objects through visualObj. SetRunStyles later
 * styles each token's Run, using the span's current Foreground.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using iTextSimilarity;

namespace DocDiffPro
{
    public class SentenceSpan : Span
    {
        public Sentence m_sentence;
        public Paragraph Para;
        public Sentence Sentence
        {
            get{
                return m_sentence;
            }
        }

        /// <summary>
        /// Every branch sets both of its values, so calling this again after the flags change also
        /// resets properties an earlier call set.
        /// </summary>
        public void SetSpanStyle()
        {
            if( m_sentence.isHeading ) {
                this.FontSize = DocumentDecoration.HeadingTextSize;
                this.FontWeight = System.Windows.FontWeights.Bold;
            }
            else {
                this.FontSize = DocumentDecoration.TextSize;
                this.FontWeight = System.Windows.FontWeights.Normal;
            }
            if(m_sentence.isQuotation) {
                this.FontStyle = System.Windows.FontStyles.Italic;
            }
            else {
                this.FontStyle = System.Windows.FontStyles.Normal;
            }
            if(m_sentence.isReference) {
                this.Foreground = System.Windows.Media.Brushes.DarkGray;
            }
            else {
                this.Foreground = System.Windows.Media.Brushes.Black;
            }
        }
        public SentenceSpan(Sentence sentence)
        {
            m_sentence = sentence;
            m_sentence.visualObj = this;
            SetSpanStyle();

            StringBuilder strBuilder = new StringBuilder();
            // j holds the last index, so every token from 0 to j is visited once.
            for( int j = m_sentence.tokens.Count - 1, i = 0; i <= j; i++ ) {
                Token token = m_sentence.tokens[ i ];
                strBuilder.Clear();
                // Words and numbers add their string; other tokens add their single character
                // unless it is '\0', leaving the Run empty or just a space.
                if( ( token.tokenType == Token.Word || token.tokenType == Token.Number ) ) {
                    strBuilder.Append( token.str );
                }
                else if( !token.chr.Equals('\0') ) {
                    strBuilder.Append( token.chr );
                }
                if( token.isSpaced ) {
                    strBuilder.Append(" ");
                }
                Run run = new Run( strBuilder.ToString() );
                token.visualObj = run;
                this.Inlines.Add( run );
                // The i != j check keeps a LineBreak from being added after the final token.
                if( token.carryReturn && i != j ) {
                    this.Inlines.Add( new System.Windows.Documents.LineBreak() );
                }
            }
        }
        /// <summary>
        /// The span's Foreground is passed in, so a reference sentence's dark gray reaches each
        /// token's styling.
        /// </summary>
        public void SetRunStyles(EvaluationOptions opts)
        {
            foreach(Token token in m_sentence.tokens) {
                DocumentDecoration.SetRunStyle( token, this.Foreground, opts );
            }
        }
    }
}
