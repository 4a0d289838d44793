/*
 * Shows the selected sentence of the main document beside the selected sentence of the compared
 * document, and lets the user click words to toggle their common flag. Window_Loaded displays
 * sentences returned by Duplicate(true); the two run-click handlers find the clicked token, toggle
 * its flags, restyle it and set m_modified. OkButton_Click commits only when m_modified is set: it
 * links the underlying sentences through similarTo and copiedby and writes each token's flags back
 * to its duplicateOf.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using iTextSimilarity;

namespace DocDiffPro
{
    /// <summary>
    /// SentencePairDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SentencePairDialog : Window
    {
        Sentence m_sentence;
        Sentence m_compared;
        bool m_modified = false;

        public SentencePairDialog()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;

            // duplicate sentences
            m_sentence = app.m_doc.SelectedSpan.Sentence.Duplicate(true);
            m_compared = app.m_docSel.SelectedSpan.Sentence.Duplicate(true);

            // The span is added to the paragraph and also keeps it in Para, so the link runs both
            // ways.
            SentenceSpan span = new SentenceSpan(m_sentence);
            span.SetRunStyles(app.m_opts);

            Paragraph p = new Paragraph();
            p.Inlines.Add(span);
            span.Para = p;
            EvaluatedSentence.Blocks.Add(p);

            span = new SentenceSpan(m_compared);
            span.SetRunStyles(app.m_opts);
            p = new Paragraph();
            p.Inlines.Add(span);
            span.Para = p;
            OriginalSentence.Blocks.Add(p);
        }

        // main document sentence run
        private void EvaluatedRunClick(object sender, MouseButtonEventArgs e)
        {
            Token tok = null;
            Run run = sender as Run;
            App app = Application.Current as App;

            // find matching token in the selected sentence
            foreach (Token t in m_sentence.tokens)
            {
                // Only word, Null and non-English-character tokens are matched against the clicked
                // Run; other token types are skipped before their visualObj is cast.
                if (t.tokenType == Token.Word || t.tokenType == Token.Null || t.tokenType == Token.NonEngChar)
                {
                    if ((t.visualObj as Run).Equals(run))
                    {
                        tok = t;
                        break;
                    }
                }
            }
            if (tok == null) return;

            // When SetBit is present the flag is ANDed with BitMask, otherwise SetBit is ORed in;
            // for example SetBit 4 on commonFlag 1 gives 5.
            if ((tok.commonFlag & app.m_opts.SetBit) != 0)
                tok.commonFlag &= app.m_opts.BitMask;
            else
                tok.commonFlag |= app.m_opts.SetBit;

            SentenceSpan span = m_sentence.visualObj as SentenceSpan;
            DocumentDecoration.SetRunStyle(tok, span.Foreground, app.m_opts);
            // modifiedFlag only gains SetBit, so a second click that toggles commonFlag back still
            // leaves the token marked as touched.
            tok.modifiedFlag |= app.m_opts.SetBit;


            m_modified = true;
        }

        // compared document sentence run
        private void OriginalRunClick(object sender, MouseButtonEventArgs e)
        {
            Token tok = null;
            Run run = sender as Run;
            App app = Application.Current as App;

            // find matching token in the compared sentence
            foreach (Token t in m_compared.tokens)
            {
                if (t.tokenType == Token.Word || t.tokenType == Token.Null || t.tokenType == Token.NonEngChar)
                {
                    if ((t.visualObj as Run).Equals(run))
                    {
                        tok = t;
                        break;
                    }
                }
            }
            // Same lookup and toggle as EvaluatedRunClick, applied to the compared sentence.
            if (tok == null) return;

            if ((tok.commonFlag & app.m_opts.SetBit) != 0)
                tok.commonFlag &= app.m_opts.BitMask;
            else
                tok.commonFlag |= app.m_opts.SetBit;
            
            SentenceSpan span = m_compared.visualObj as SentenceSpan;
            DocumentDecoration.SetRunStyle(tok, span.Foreground, app.m_opts);
            tok.modifiedFlag |= app.m_opts.SetBit;

            m_modified = true;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Without any click, OK closes with false like Cancel and nothing is written back.
            if (m_modified == false)
            {
                DialogResult = false;
                return;
            }

            App app = Application.Current as App;
            // The document counts as manually compared only once OK copies the edits back.
            app.m_docSel.IsManuallyCompared = true;
            Sentence org = m_sentence.duplicateOf;
            Sentence cmp = m_compared.duplicateOf;

            // similarTo is indexed by m_opts.DocIndex; the link is replaced only when it is null
            // or names another sentence, and an existing copiedby on cmp is kept.
            Sentence tmp = org.similarTo[app.m_opts.DocIndex];
            if (tmp == null || tmp.Equals(cmp) == false)
            {
                org.similarTo[app.m_opts.DocIndex] = cmp;
                if (cmp.copiedby == null)
                    cmp.copiedby = org;
            }

            // Both flags are assigned rather than merged, so each underlying token ends up exactly
            // as edited here.
            foreach (Token token in m_sentence.tokens)
            {
                Token tok = token.duplicateOf;
                tok.commonFlag = token.commonFlag;
                tok.modifiedFlag = token.modifiedFlag;
            }
            foreach (Token token in m_compared.tokens)
            {
                Token tok = token.duplicateOf;
                tok.commonFlag = token.commonFlag;
                tok.modifiedFlag = token.modifiedFlag;
            }

            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
