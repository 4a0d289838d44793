using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DocDiffPro
{
    /// <summary>
    /// Manual comparison of the evaluated document with the selected compared document. A sentence
    /// selected on each side is opened in SentencePairDialog, where shared words are marked by hand.
    /// </summary>
    public partial class ManualPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// MainPage opens this page only when both app.m_doc and app.m_docSel are set.
        /// </summary>
        public ManualPage()
        {
            InitializeComponent();

            App app = Application.Current as App;

            EvaluatedFileName.Text = string.Format(Properties.Resources.ContentOfFmt, app.m_doc.FileName);
            OriginalFileName.Text = string.Format(Properties.Resources.ContentOfFmt, app.m_docSel.FileName);

            // Both documents are drawn again here, so MainPage rebuilds its own views on return.
            app.m_doc.ToFlowDocument(EvaluatedDoc);
            app.m_docSel.ToFlowDocument(OriginalDoc);

            // The shared words of this pair are coloured, and the dialog marks words in its slot.
            app.m_opts.DocIndex = app.m_docSel.DocIndex;
            app.m_doc.ShowCommonWords(app.m_opts);
            app.m_docSel.ShowCommonWords(app.m_opts);

            ShowResult();
            MessageLabel.Text = Properties.Resources.LegendPrompt2;

            // However the page is left (its Back button, Escape or the window's Back), MainPage
            // draws the pair again with the results made here.
            Unloaded += (sender, e) =>
            {
                app.m_mainPage.ReloadSelectedDocumentPair();
                app.m_mainPage.ShowSelectedPercentage();
                app.m_mainPage.ShowTotalPercentage();
            };
        }

        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                ComparePairButton_Click(null, null);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Escape)
            {
                BackButton_Click(null, null);
                e.Handled = true;
                return;
            }
        }

        private void ShowResult()
        {
            App app = Application.Current as App;

            // A Percentage of -1 means the pair has no result yet.
            if (app.m_docSel.Percentage == -1)
            {
                ResultPrompt.Text = Properties.Resources.NoResult;
            }
            else if (app.m_docSel.IsValid)
            {
                string tmp = string.Format(Properties.Resources.ResultFmt2, app.m_doc.Words, app.m_docSel.CommonWords, app.m_docSel.Percentage);
                if (app.m_docSel.IsManuallyCompared)
                    tmp += Properties.Resources.ManuallyCompared;
                ResultPrompt.Text = tmp;
            }
            else
            {
                ResultPrompt.Text = Properties.Resources.ResultInvalid;
            }
        }

        // The clicked sentence becomes the document's selected sentence; the previous one is cleared.
        private void SelectSpan(DocumentForEval doc, SentenceSpan span)
        {
            if (doc.SelectedSpan != null)
                doc.SelectedSpan.Background = Brushes.Transparent;
            doc.SelectedSpan = span;
            span.Background = Brushes.Yellow;
        }

        private void EvaluatedSpanClick(object sender, MouseButtonEventArgs e)
        {
            App app = Application.Current as App;
            SelectSpan(app.m_doc, sender as SentenceSpan);
        }

        private void OriginalSpanClick(object sender, MouseButtonEventArgs e)
        {
            App app = Application.Current as App;
            SelectSpan(app.m_docSel, sender as SentenceSpan);
        }

        private void ComparePairButton_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;

            // The dialog works on the selected sentence of each side, so both must be selected.
            if (app.m_doc.SelectedSpan == null || app.m_docSel.SelectedSpan == null)
            {
                return;
            }

            SentencePairDialog dlg = new SentencePairDialog();
            dlg.Owner = Window.GetWindow(this);
            // The dialog returns true only when words were marked and OK copied them back.
            if (dlg.ShowDialog() != true)
            {
                return;
            }

            app.m_doc.SelectedSpan.SetRunStyles(app.m_opts);
            app.m_docSel.SelectedSpan.SetRunStyles(app.m_opts);

            // The pair and the total are counted again from the token flags, with the same
            // truncating percentage as after a comparison.
            app.m_docSel.CommonWords = app.m_doc.CountCommonWords(app.m_opts, app.m_docSel.DocIndex);
            app.m_docSel.Percentage = app.m_docSel.CommonWords * 100 / app.m_doc.Words;
            app.m_doc.CommonWords = app.m_doc.CountTotalCommonWords(app.m_opts);
            app.m_doc.Percentage = app.m_doc.CommonWords * 100 / app.m_doc.Words;

            ShowResult();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Going back shows the one main page again, kept alive with its list of compared
            // documents.
            NavigationService.GoBack();
        }
    }
}
