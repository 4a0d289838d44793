/*
 * Runs the main page of a document comparison tool: one document to evaluate, and a set of
 * compared documents that are each scored against it by shared words. The evaluated document is
 * app.m_doc and the selected compared document is app.m_docSel. Compared documents sit in the
 * app.m_orig slots and are mirrored, in display order, by m_srcList, which backs the list view.
 * Documents can come from the command line, file dialogs, drag and drop, or the clipboard.
 * Comparisons run on a BackgroundWorker through SimilarityEvaluator, and the total is computed
 * from their results when they finish. Changing options or sentences invalidates results, so the
 * next comparison only redoes what is stale. Reports are exported as Word files through NPOI, or
 * as HTML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Text;
using System.Collections.ObjectModel;
using iTextSimilarity;
using NPOI.XWPF.UserModel;
using NPOI.OpenXmlFormats.Wordprocessing;

namespace DocDiffPro
{
	using Forms = System.Windows.Forms;

    public partial class MainPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// The number of app.m_orig slots that most loops here scan, and the cap checked when files
        /// are dropped on the compared pane.
        /// </summary>
        private const int MaxOriginals = 64;

        /// <summary>
        /// Holds the same DocumentForEval objects as the non-null app.m_orig slots, but in list
        /// order, which sorting can change. A document's slot is kept in its DocIndex, not its
        /// position here.
        /// </summary>
        private ObservableCollection<DocumentForEval> m_srcList = new ObservableCollection<DocumentForEval>();

        /// <summary>
        /// ShowDashboard clears this and ShowSelectedDocContents sets it. SelectionChanged and Tab
        /// read it to decide which view the right pane is in.
        /// </summary>
        private bool m_viewSelected;    // 每次选择另一篇对照文档时置为true, 按Tab切换时置false，以便改变对照文档后显示结果
        /// <summary>
        /// Set by the span click handlers. F2 and ShowSentenceDialog use it to pick which pane's
        /// sentence to edit and which results to invalidate.
        /// </summary>
        private bool m_focusedOnOrig;

        /// <summary>
        /// Written on the worker thread by DoComparisons and read on the UI thread by
        /// ReportComparisonProgress; -1 until the first stale document is reached.
        /// </summary>
        private int m_curOrigIndex = -1;    // 当前正在比对的doc.orig索引

        // The running comparison, so that a second one is not started beside it.
        private BackgroundWorker m_worker;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();

            // Both panes start with their drag-here prompts until a document is loaded.
            ShowEvaluatedDocPrompt();
            ShowComparedDocPrompt();

            DocSrcListView.ItemsSource = m_srcList;

            // 看一下有没有命令行参数
            App app = Application.Current as App;
            // The startup message and the option values are prepared by App before this page
            // exists.
            MessageLabel.Text = app.m_startupMsg;
            app.m_mainPage = this;   // 把控制权转移到这儿来

            // Only the "off" case is written, so the box's initial checked state stands for "on".
            if (!app.m_opts.IgnoreQuotation)
            {
                IgnoreQuoteCheckBox.IsChecked = false;
            }

            if (!app.m_opts.IgnoreReference)
            {
                IgnoreRefCheckBox.IsChecked = false;
            }

            // 处理所有命令行文档
            if (app.m_fileList.Count > 0)
            {
                // The first command-line file becomes the evaluated document and the rest become
                // compared documents; for arguments a.docx b.docx c.pdf, a.docx is evaluated and
                // b.docx and c.pdf are compared.
                OpenEvaluatedFile(app.m_fileList[0]);

                if (app.m_fileList.Count > 1)
                {
                    // Copies arguments 1..Count-1 into an array, so files[0] is the second
                    // argument.
                    string[] files = new string[app.m_fileList.Count - 1];
                    for (int i = 1; i < app.m_fileList.Count; ++i)
                        files[i - 1] = app.m_fileList[i];
                    AddSourceFiles(files);

                    if (m_srcList.Count > 0)
                    {
                        // Selecting the first entry and calling the compare handler with null
                        // arguments follows the same path as Ctrl+F5, so a command-line run starts
                        // comparing at once.
                        DocSrcListView.SelectedIndex = 0;
                        CompareDocsButton_Click(null, null);
                    }
                }

                // Emptied so the same files are not processed again.
                app.m_fileList.Clear();
            }
        }

        /// <summary>
        /// Handles keyboard shortcuts by calling the same handlers as the buttons, with null
        /// arguments. Ctrl combinations are checked first, then plain keys. Every key that is acted
        /// on sets e.Handled, so it does not reach the focused control; any other key passes
        /// through untouched.
        /// </summary>
        public void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            App app = Application.Current as App;

            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (e.Key == Key.X)     // 试图捕捉 Ctrl-X 组合键
                {
                    // Ctrl+X resets the page without any confirmation: the list, both prompts and
                    // both result labels, and the shared document state on App.
                    m_srcList.Clear();
                    EvalDocPrompt.Text = Properties.Resources.OpenDocPrompt;
                    PercentagePrompt1.Text = "??%";
                    ResultPrompt1.Text = Properties.Resources.NoResult;
                    PercentagePrompt2.Text = "??%";
                    ResultPrompt2.Text = Properties.Resources.NoResult;
                    MessageLabel.Text = Properties.Resources.Ready;
                    
                    ShowEvaluatedDocPrompt();
                    ShowComparedDocPrompt();

                    app.m_doc = null;
                    app.m_docSel = null;
                    // Every slot is emptied, so the next files added start again from slot 0.
                    for (int i = 0; i < MaxOriginals; ++i)
                        app.m_orig[i] = null; 

                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.O)
                {
                    FileOpenButton_Click(null, null);
                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.Add)
                {
                    AddDocSourceButton_Click(null, null);
                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.V)
                {
                    // PasteButton_Click does not read its sender, so passing the button changes
                    // nothing.
                    PasteButton_Click(this.PasteButton, null);
                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.S)
                {
                    // Passing SaveReportButton as the sender makes the handler open its menu
                    // rather than save, so the user still chooses the report type.
                    SaveReportButton_Click(SaveReportButton, null);
                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.F5)
                {
                    // Ctrl+F5 starts a comparison; the handler returns quietly if one is already
                    // running or nothing needs comparing.
                    CompareDocsButton_Click(null, null);
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                if (e.Key == Key.F1)
                {
                    HelpButton_Click(null, null);
                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.F2)
                {
                    // 创建句子编辑/批注窗口
                    if (!m_focusedOnOrig)
                    {
                        // F2 edits the highlighted sentence of whichever pane was clicked last,
                        // and does nothing if that pane has no selected sentence.
                        if (app.m_doc != null && app.m_doc.SelectedSpan != null)
                        {
                            ShowSentenceDialog(app.m_doc.SelectedSpan);
                        }
                    }
                    else
                    {
                        if (app.m_docSel != null && app.m_docSel.SelectedSpan != null)
                        {
                            ShowSentenceDialog(app.m_docSel.SelectedSpan);
                        }
                    }
                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.Delete)
                {
                    // Delete removes the selected compared document, after the same confirmation
                    // as the button.
                    RemoveDocSourceButton_Click(null, null);
                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.Tab)
                {
                    // Tab switches the right pane between the selected document and the dashboard.
                    ChangeViewButton_Click(null, null);
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Resets the evaluated pane to its heading and a single drag-here paragraph, discarding
        /// any rendered content.
        /// </summary>
        public void ShowEvaluatedDocPrompt()
        {
            EvaluatedFileName.Text = Properties.Resources.EvaluatedDoc;

            Paragraph parag = new Paragraph();
            Run run = new Run(Properties.Resources.DragEvaluatedFileHere);
            run.FontSize = DocumentDecoration.HeadingTextSize;

            parag.Inlines.Add(run);

            EvaluatedDoc.Blocks.Clear();
            EvaluatedDoc.Blocks.Add(parag);
        }

        /// <summary>
        /// Also resets the selected-document result labels, because with the prompt shown there is
        /// no selected pair to report on.
        /// </summary>
        public void ShowComparedDocPrompt()
        {
            PercentagePrompt2.Text = "??%";
            ResultPrompt2.Text = Properties.Resources.NoResult;

            OriginalFileName.Text = Properties.Resources.ComparedDoc;

            Paragraph parag = new Paragraph();
            Run run = new Run(Properties.Resources.DragOriginalFileHere);
            run.FontSize = DocumentDecoration.HeadingTextSize;

            parag.Inlines.Add(run);

            OriginalDoc.Blocks.Clear();
            OriginalDoc.Blocks.Add(parag);
        }

        /// <summary>
        /// Percentage -1 marks a total that has not been computed; it shows as "??%". A computed
        /// total that has since been invalidated keeps its number, but the detail line says it is
        /// invalid.
        /// </summary>
        public void ShowTotalPercentage()
        {
            App app = Application.Current as App;
            
            if (app.m_doc == null || app.m_doc.Percentage == -1)
            {
                PercentagePrompt1.Text = "??%";
                ResultPrompt1.Text = Properties.Resources.NoResult;
                return;
            }
            
            PercentagePrompt1.Text = app.m_doc.Similarity;

            if (app.m_doc.IsValid)
                ResultPrompt1.Text = string.Format(Properties.Resources.ResultFmt1, app.m_doc.Words, app.m_doc.CommonWords, app.m_doc.Percentage);
            else
                ResultPrompt1.Text = Properties.Resources.ResultInvalid;
        }

        /// <summary>
        /// The detail line uses the evaluated document's word count as its base, the same divisor
        /// DoComparisons uses for each compared document.
        /// </summary>
        public void ShowSelectedPercentage()
        {
            App app = Application.Current as App;
            if (app.m_doc == null || app.m_docSel == null || app.m_docSel.Percentage == -1)
            {
                PercentagePrompt2.Text = "??%";
                ResultPrompt2.Text = Properties.Resources.NoResult;
                return;
            }

            PercentagePrompt2.Text = app.m_docSel.Similarity;

            if (app.m_docSel.IsValid)
            {
                string tmp = string.Format(Properties.Resources.ResultFmt2, app.m_doc.Words, app.m_docSel.CommonWords, app.m_docSel.Percentage);
                if (app.m_docSel.IsManuallyCompared)
                    tmp += Properties.Resources.ManuallyCompared;
                ResultPrompt2.Text = tmp;
            }
            else
                ResultPrompt2.Text = Properties.Resources.ResultInvalid;
        }

        /// <summary>
        /// Rebuilds the right pane as a summary: the total, then every compared document sorted by
        /// similarity with its title and path, then legend lines when needed. It reads app.m_doc
        /// without a null check, so callers must make sure an evaluated document exists.
        /// </summary>
        public void ShowDashboard()
        {
            App app = Application.Current as App;
            OriginalFileName.Text = Properties.Resources.SummaryOfEvaluation;
            OriginalDoc.Blocks.Clear();

            // Clearing the flag makes the next Tab go back to the selected document.
            m_viewSelected = false;
            bool showInvalid = false;
            bool hasManualComp = false;

            // 先放置一些容易记下的汇总信息
            Paragraph parag = new Paragraph();

            string tmp = Properties.Resources.NoResult;
            // The invalid footnote appears either when no total has been computed or when the
            // total is stale.
            if (app.m_doc.Percentage != -1)
            {
                tmp = string.Format(Properties.Resources.SummaryOfEvaluationFmt, app.m_doc.Percentage);
                if (!app.m_doc.IsValid)
                {
                    tmp += "  ";
                    tmp += Properties.Resources.ResultInvalid;
                    showInvalid = true;
                }
            }
            else
            {
                showInvalid = true;
            }

            Run run = new Run(tmp);
            run.FontSize = DocumentDecoration.TextSize;
            parag.Inlines.Add(run);
            OriginalDoc.Blocks.Add(parag);

            // 放置列表行标题
            parag = new Paragraph();
            run = new Run(Properties.Resources.ComparedDocs);
            run.FontWeight = FontWeights.Bold;
            run.FontSize = DocumentDecoration.HeadingTextSize;
            parag.Inlines.Add(run);
            OriginalDoc.Blocks.Add(parag);

            // 挨个往里放各行
            List<DocumentForEval> tmpList = new List<DocumentForEval>();
            // The summary walks the slots rather than m_srcList, so it does not depend on how the
            // list is currently sorted.
            for (int i = 0; i < MaxOriginals; ++i)
            {
                if (app.m_orig[i] != null)
                    tmpList.Add(app.m_orig[i]);
            }

            // The comparer y - x puts larger percentages first; for x = 80 and y = 35 it returns
            // -45, so 80 comes first.
            if (tmpList.Count > 1)
                tmpList.Sort((x, y) => y.Percentage - x.Percentage);    // 按相似度降序排序

            parag = new Paragraph();
            // Each entry has the similarity in bold, a manual mark or spaces, and the title, then
            // the path on its own line in small grey text.
            foreach (DocumentForEval doc in tmpList)
            {
                run = new Run(doc.Similarity);
                
                run.FontWeight = FontWeights.Bold;
                run.FontSize = DocumentDecoration.TextSize;
                parag.Inlines.Add(run);
                                
                if (doc.IsManuallyCompared)
                {
                    tmp = Properties.Resources.ManuallyCompared + "    ";
                    hasManualComp = true;
                }
                else
                {
                    tmp = "    ";
                }
                tmp += doc.Title;
                run = new Run(tmp);
                run.FontSize = DocumentDecoration.TextSize;
                parag.Inlines.Add(run);
                parag.Inlines.Add(new LineBreak());

                run = new Run(doc.PathName);
                run.FontSize = DocumentDecoration.FileNameTextSize;
                run.Foreground = Brushes.DarkGray;
                parag.Inlines.Add(run);
                parag.Inlines.Add(new LineBreak());
            }

            OriginalDoc.Blocks.Add(parag);

            // The manual legend is added only if at least one listed document was compared
            // manually.
            if (hasManualComp)
            {
                parag = new Paragraph();
                run = new Run(Properties.Resources.ResultManual);
                run.FontSize = DocumentDecoration.TextSize;
                parag.Inlines.Add(run);
                OriginalDoc.Blocks.Add(parag);
            }

            if (showInvalid)
            {
                parag = new Paragraph();
                run = new Run("* = " + Properties.Resources.ResultInvalid);
                run.FontSize = DocumentDecoration.TextSize;
                parag.Inlines.Add(run);
                OriginalDoc.Blocks.Add(parag);
            }

            // Overrides any legend text left in the status line by the selected-document view.
            MessageLabel.Text = Properties.Resources.Ready;
        }

        /// <summary>
        /// Renders the selected compared document in the right pane. With showCommonWords set, it
        /// first points the shared app.m_opts.DocIndex at that document's slot, so both panes
        /// highlight the sentences shared by this pair. That shared index also decides which
        /// counterpart an evaluated-sentence click jumps to.
        /// </summary>
        public void ShowSelectedDocContents(bool showCommonWords)
        {
            App app = Application.Current as App;
            if (app.m_docSel == null) return;

            m_viewSelected = true;

            OriginalFileName.Text = string.Format(Properties.Resources.ContentOfFmt, app.m_docSel.FileName);
            // ToFlowDocument rebuilds the pane from scratch, so highlights are only present if
            // ShowCommonWords runs after it.
            app.m_docSel.ToFlowDocument(OriginalDoc);
            
            // 显示具有各自颜色的相同句子 ...
            if (showCommonWords)
            {
                app.m_opts.DocIndex = app.m_docSel.DocIndex;
                app.m_docSel.ShowCommonWords(app.m_opts);
                if (app.m_doc != null)
                {
                    app.m_doc.ShowCommonWords(app.m_opts);
                }
            }

            // The legend text differs for manually compared documents.
            if (app.m_docSel.IsManuallyCompared) MessageLabel.Text = Properties.Resources.LegendPrompt2;
            else MessageLabel.Text = Properties.Resources.LegendPrompt1;
        }

        /// <summary>
        /// Re-renders both panes and their highlights with the current options and DocIndex. It
        /// reads both app.m_doc and app.m_docSel without null checks, so both must be set.
        /// </summary>
        public void ReloadSelectedDocumentPair()
        {
            App app = Application.Current as App;

            app.m_doc.ToFlowDocument(EvaluatedDoc);
            app.m_doc.ShowCommonWords(app.m_opts);
            app.m_docSel.ToFlowDocument(OriginalDoc);
            app.m_docSel.ShowCommonWords(app.m_opts);
            
            MessageLabel.Text = Properties.Resources.LegendPrompt2;
        }

        // 打开待评估文档
        private void FileOpenButton_Click(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            // Single-file dialog for the evaluated document; the filter offers .docx, .doc, .pdf
            // and .txt together or one type at a time.
            dlg.Title = Properties.Resources.EvaluatedDoc;
            dlg.Filter = "Document files (*.docx;*.doc;*.pdf;*.txt)|*.docx;*.doc;*.pdf;*.txt|MS Word files (*.docx)|*.docx|Word 2003 files (*.doc)|*.doc|Portable Document files (*.pdf)|*.pdf|Plain Text files (*.txt)|*.txt";
            dlg.RestoreDirectory = true;
            dlg.CheckFileExists = true;
            dlg.Multiselect = false;

            // Show open file dialog box
            if (dlg.ShowDialog() == Forms.DialogResult.OK)
            {
                // Cancelling the dialog leaves the current evaluated document in place.
                OpenEvaluatedFile(dlg.FileName);
            }
        }

        // 拖动文件到“输入（源）文件”区域
        private void EvaluatedDoc_DragOver(object sender, DragEventArgs e)
        {
            // Accepting every effect lets the pane show a drop cursor for any dragged data; Drop
            // then checks for files.
            e.Effects = DragDropEffects.All;
            e.Handled = true;
        }

        private void EvaluatedDoc_Drop(object sender, DragEventArgs e)
        {
            // 处理文件的拖放
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Only the first dropped file is used, since there is a single evaluated document.
                String[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (fileNames.Length > 0)
                {
                    OpenEvaluatedFile(fileNames[0]);
                }
            }
        }

        /// <summary>
        /// Replaces the evaluated document with a file. If LoadFile returns null, everything stays
        /// as it was. Otherwise the new document is rendered, and the status of every compared
        /// document is reset, because their stored results were measured against the old document.
        /// The labels are then refreshed from that reset state.
        /// </summary>
        private void OpenEvaluatedFile(string pathName)
        {
            App app = Application.Current as App;
            DocumentForEval tmp = app.LoadFile(pathName);
            if (tmp == null) return;

            app.m_doc = tmp;
            app.m_doc.ToFlowDocument(EvaluatedDoc);
            for (int i = 0; i < MaxOriginals; ++ i)
            {
                if (app.m_orig[i] != null)
                    app.m_orig[i].ResetDocumentStatus();
            }
            ShowTotalPercentage();
            ShowSelectedPercentage();
            EvalDocPrompt.Text = string.Format(Properties.Resources.EvalDocInfoFmt, app.m_doc.FileName, app.m_doc.Words);
            EvaluatedFileName.Text = string.Format(Properties.Resources.ContentOfFmt, app.m_doc.FileName);
            MessageLabel.Text = Properties.Resources.EvaluatedDoc + ": " + pathName;
        }

        /// <summary>
        /// Uses clipboard text as the evaluated document, resetting compared results as opening a
        /// file does.
        /// </summary>
        private void PasteButton_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            string tmp = Clipboard.GetText();
            // Empty or non-text clipboard content only shows a message; the current evaluated
            // document is kept.
            if (string.IsNullOrEmpty(tmp))
            {
                MessageBox.Show(Properties.Resources.PastedTextNone);
                return;
            }

            // Title and PathName both hold the pasted-text label, and the word count is computed
            // here with the current options, since no file loader is involved.
            app.m_doc = new DocumentForEval(tmp);
            app.m_doc.Title = Properties.Resources.PastedText;
            app.m_doc.PathName = Properties.Resources.PastedText;
            app.m_doc.Words = app.m_doc.CountWords(app.m_opts);
            app.m_doc.ToFlowDocument(EvaluatedDoc);
            for (int i = 0; i < MaxOriginals; ++i)
            {
                if (app.m_orig[i] != null)
                    app.m_orig[i].ResetDocumentStatus();
            }
            ShowTotalPercentage();
            ShowSelectedPercentage();
            EvalDocPrompt.Text = string.Format(Properties.Resources.EvalDocInfoFmt, Properties.Resources.PastedText, app.m_doc.Words);
            EvaluatedFileName.Text = string.Format(Properties.Resources.ContentOfFmt, Properties.Resources.PastedText);
            MessageLabel.Text = Properties.Resources.EvaluatedDoc + ": " + Properties.Resources.PastedText;
        }

        // 添加比对文档
        private void AddDocSourceButton_Click(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Title = Properties.Resources.ComparedDoc;
            dlg.Filter = "Document files (*.docx;*.doc;*.pdf;*.txt)|*.docx;*.doc;*.pdf;*.txt|MS Word files (*.docx)|*.docx|Word 2003 files (*.doc)|*.doc|Portable Document files (*.pdf)|*.pdf|Plain Text files (*.txt)|*.txt";
            dlg.RestoreDirectory = true;
            dlg.CheckFileExists = true;
            // Several compared documents can be picked at once. Unlike a drop, there is no count
            // check up front; AddSourceFiles stops when it runs out of free slots.
            dlg.Multiselect = true;  // 允许一次性添加多篇比对文档
            // Show open file dialog box
            if (dlg.ShowDialog() == Forms.DialogResult.OK)
            {
                AddSourceFiles(dlg.FileNames);
            }
        }

        // 拖动文件到“比对（源）文件”区域
        private void OriginalDoc_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.All;
            e.Handled = true;
        }

        private void OriginalDoc_Drop(object sender, DragEventArgs e)
        {
            // 处理文件的拖放
            string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (fileNames == null) return;
            // The whole drop is refused if it could overflow the list; with 60 listed and 5
            // dropped, 65 > 64, so none are added, even if some are duplicates.
            if (fileNames.Length + m_srcList.Count > MaxOriginals)
            {
                MessageBox.Show(Properties.Resources.Max64Docs, Properties.Resources.ComparedDoc);
                return;
            }

            AddSourceFiles(fileNames);
        }

        // 列表框中添加多篇比对文档，并选定最后添加的文档
        private void AddSourceFiles(string[] files)
        {
            // Adds each new file to the first free slot and to the list, skipping files already
            // open. It then selects the last one added and shows it without highlights.
            App app = Application.Current as App;
            DocumentForEval tmp = null;
            int lastDocIndex = -1;   // 最近添加的比对文档索引, 用于试图避免bug: DocSrcListView.SelectedIndex = -1;

            foreach (var fileName in files)
            {
                bool fileOpened = false;
                // Paths are compared case-insensitively; a file that is already the evaluated
                // document or already compared is skipped without a message.
                if (app.m_doc != null && string.Compare(app.m_doc.PathName, fileName, true) == 0)
                {
                    fileOpened = true;
                }

                for (int i = 0; i < app.m_orig.Length; ++i)
                {
                    if (app.m_orig[i] != null && string.Compare(app.m_orig[i].PathName, fileName, true) == 0)
                    {
                        fileOpened = true;
                        break;
                    }
                }

                if (!fileOpened)
                {
                    // 取消64文件的限制
                    int i = -1;
                    // Taking the first empty slot reuses slots freed by removals, so DocIndex
                    // always equals the slot number.
                    for (int j = 0; j < app.m_orig.Length; ++j)
                    {
                        if (app.m_orig[j] == null)
                        {
                            i = j;
                            break;
                        }
                    }
                    // When no slot is free, the batch stops after a message; files already added
                    // in this batch are kept.
                    if (i == -1)
                    {
                        MessageBox.Show(Properties.Resources.Max64Docs, Properties.Resources.ComparedDoc);
                        break;
                    }

                    tmp = app.LoadFile(fileName);
                    // A load failure also ends the batch, and earlier files stay. tmp is then
                    // null, so the last file added is taken again from slot lastDocIndex below.
                    if (tmp == null) break;
                    
                    // The slot, DocIndex and list entry are filled together; later code looks
                    // documents up both by slot and through the list.
                    lastDocIndex = i;
                    app.m_orig[lastDocIndex] = tmp;
                    tmp.DocIndex = i;
                    m_srcList.Add(tmp);
                }
            }

            // Nothing new was added, so the selection and the views are left alone.
            if (lastDocIndex == -1) return;
            tmp = app.m_orig[lastDocIndex];

            // 只需要添加新文档,其他添加了的比对文档并不需要重新比对

            if (app.m_doc != null)
            {
                // The total no longer covers every compared document, so it is marked stale; the
                // newly added document itself is still uncompared.
                app.m_doc.Invalidate();
            }

            // Setting SelectedItem can raise SelectionChanged, which shows the document with
            // highlights; the ShowSelectedDocContents(false) call below renders it again without
            // them, because a new document has no results yet.
            DocSrcListView.SelectedItem = tmp;
            app.m_docSel = tmp;
            // Points span clicks and the individual reports at the new document's slot.
            app.m_opts.DocIndex = lastDocIndex;

            // 当列表框中添加过多文档时，会很麻烦
            DocSrcListView.ScrollIntoView(tmp);

            ShowSelectedPercentage();

            ShowSelectedDocContents(false);
            MessageLabel.Text = Properties.Resources.ComparedDoc + ": " + tmp.PathName;
        }

        // 删除整条列表项
        private void RemoveDocSourceButton_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            // Needs a selected compared document; without one, Delete and the button do nothing.
            if (app.m_docSel == null) return;

            // Nothing changes unless the user answers Yes.
            if (MessageBox.Show(Properties.Resources.ConfirmRemoveOrig, Properties.Resources.RemoveDocSource, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            // The position is taken before removal so that the entry that slides into it can be
            // selected next.
            int selIndex = m_srcList.IndexOf(app.m_docSel);

            // Frees the slot for reuse by AddSourceFiles.
            app.m_orig[app.m_docSel.DocIndex] = null;
            m_srcList.Remove(app.m_docSel);

            if (app.m_doc != null)
            {
                // Drops the evaluated document's links to the removed slot and clears its
                // highlights.
                app.m_doc.ClearCommonFlags(app.m_docSel.DocIndex);
                app.m_doc.ShowCommonWords(null);
                // The total is recomputed when documents remain and all are valid. Removing the
                // last one resets the evaluated document as Clear all does.
                if (m_srcList.Count > 0)
                {
                    // If any remaining document is stale, the old total is left in place and
                    // ShowTotalPercentage reports it as invalid until the next comparison.
                    bool allValid = true;

                    for (int i = 0; i < MaxOriginals; ++i)
                    {
                        if (app.m_orig[i] != null && !app.m_orig[i].IsValid)
                        {
                            allValid = false;
                            break;
                        }
                    }

                    if (allValid)
                    {
                        app.m_doc.CommonWords = app.m_doc.CountTotalCommonWords(app.m_opts);
                        // Integer percentage, truncated: 37 common words out of 120 gives 3700 /
                        // 120 = 30.
                        app.m_doc.Percentage = app.m_doc.CommonWords * 100 / app.m_doc.Words;
                    }
                }
                else
                {
                    app.m_doc.ResetDocumentStatus();
                }

                ShowTotalPercentage();
            }

            // Moves the index back when the last entry was removed; removing item 4 of 5 leaves 4
            // items, so index 3 is selected. Removing the only item gives -1.
            if (selIndex >= m_srcList.Count)
            {
                selIndex = m_srcList.Count - 1;
            }

            // With an entry left, it becomes the selection and is shown with highlights; otherwise
            // the compared pane returns to its prompt.
            if (selIndex != -1)
            {
                app.m_docSel = m_srcList[selIndex];
                ShowSelectedPercentage();
                ShowSelectedDocContents(true);

                DocSrcListView.SelectedItem = app.m_docSel;
                DocSrcListView.ScrollIntoView(app.m_docSel);
            }
            else
            {
                app.m_docSel = null;
                ShowSelectedPercentage();
                ShowComparedDocPrompt();
            }
        }

        // 清空列表项
        private void ClearDocSourceButton_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            // An empty list returns before the confirmation is asked.
            if (m_srcList.Count == 0) return;

            if (MessageBox.Show(Properties.Resources.ConfirmRemoveOrig, Properties.Resources.RemoveDocSource, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            if (app.m_doc != null)
            {
                // With no compared documents left, the evaluated document's results are reset and
                // its highlights removed.
                app.m_doc.ResetDocumentStatus();
                app.m_doc.ShowCommonWords(null);
            }

            app.m_docSel = null;
            m_srcList.Clear();
            // Every slot is freed, so numbering starts again from slot 0.
            for (int i = 0; i < MaxOriginals; ++i)
                app.m_orig[i] = null;

            ShowTotalPercentage();
            ShowSelectedPercentage();
            ShowComparedDocPrompt();
        }

        // 如果点击了待评估句子，则聚焦到相应的比对源句子（如果有的话）
        private void EvaluatedSpanClick(object sender, MouseButtonEventArgs e)
        {
            App app = Application.Current as App;
            // sender is the clicked sentence span from the rendered evaluated document.
            SentenceSpan span = sender as SentenceSpan;
            // Focus is recorded before the null check, so F2 targets the evaluated pane after any
            // click there.
            m_focusedOnOrig = false;
            if (app.m_doc == null) return;

            // Only one span per document stays highlighted; the previous one is reset to
            // transparent.
            if (app.m_doc.SelectedSpan != null)
                app.m_doc.SelectedSpan.Background = Brushes.Transparent;
            app.m_doc.SelectedSpan = span;
            span.Background = Brushes.Yellow;

            if (app.m_docSel == null)
                return;

            if (app.m_docSel.SelectedSpan != null)
                app.m_docSel.SelectedSpan.Background = Brushes.Transparent;

            // similarTo is indexed by slot, and the current DocIndex names the selected compared
            // document. A null entry means no matching sentence in it; a null visualObj means the
            // match has not been rendered.
            Sentence counterpart = span.Sentence.similarTo[app.m_opts.DocIndex];
            if (counterpart != null && counterpart.visualObj != null)
            {
                SentenceSpan counterpartSpan = counterpart.visualObj as SentenceSpan;
                app.m_docSel.SelectedSpan = counterpartSpan;
                counterpartSpan.Background = Brushes.Yellow;
                // Scrolls the compared pane so that the matching sentence is visible.
                counterpartSpan.Para.BringIntoView();
            }
        }

        // 如果点击了比对句子，则聚焦到相应的待评估句子
        private void OriginalSpanClick(object sender, MouseButtonEventArgs e)
        {
            App app = Application.Current as App;
            SentenceSpan span = sender as SentenceSpan;
            m_focusedOnOrig = true;
            if (app.m_docSel == null) return;

            if (app.m_docSel.SelectedSpan != null)
                app.m_docSel.SelectedSpan.Background = Brushes.Transparent;
            app.m_docSel.SelectedSpan = span;
            span.Background = Brushes.Yellow;

            if (app.m_doc == null)
                return;

            if (app.m_doc.SelectedSpan != null)
                app.m_doc.SelectedSpan.Background = Brushes.Transparent;

            // copiedby links the compared sentence back to its match in the evaluated document,
            // independent of DocIndex.
            Sentence counterpart = span.Sentence.copiedby;
            if (counterpart != null && counterpart.visualObj != null)
            {
                SentenceSpan counterpartSpan = counterpart.visualObj as SentenceSpan;
                app.m_doc.SelectedSpan = counterpartSpan;
                counterpartSpan.Background = Brushes.Yellow;
                counterpartSpan.Para.BringIntoView();
            }
        }

        // 如果右击了待评估句子，则弹出对话框来编辑/批注句子
        private void EvaluatedSpan_RightClick(object sender, MouseButtonEventArgs e)
        {
            App app = Application.Current as App;
            SentenceSpan span = sender as SentenceSpan;
            // Marks the evaluated pane as focused, so ShowSentenceDialog applies the
            // evaluated-document update rules.
            m_focusedOnOrig = false;
            if (app.m_doc == null) return;

            ShowSentenceDialog(span);
        }

        // 如果右击了比对句子，则弹出对话框来编辑/批注句子
        private void OriginalSpan_RightClick(object sender, MouseButtonEventArgs e)
        {
            App app = Application.Current as App;
            SentenceSpan span = sender as SentenceSpan;
            if (app.m_docSel == null) return;
            // Focus moves to the compared pane only when a compared document is selected.
            m_focusedOnOrig = true;

            ShowSentenceDialog(span);
        }

        /// <summary>
        /// Opens the sentence editor for a span, then restyles the span and, if the text was
        /// changed, invalidates the results that depend on it. Which results those are depends on
        /// m_focusedOnOrig. Edits to the evaluated document invalidate every comparison, while
        /// edits to a compared document invalidate only that pair and the total.
        /// </summary>
        private void ShowSentenceDialog(SentenceSpan span)
        {
            App app = Application.Current as App;

            // 创建句子编辑/批注窗口
            SentenceDialog dlg = new SentenceDialog();
            dlg.sentence = span.Sentence;
            // Cancelling leaves the sentence, its styling and all results unchanged.
            if (dlg.ShowDialog() == false)
                return;

            span.SetSpanStyle();
                        
            // 更新句子相似性百分比
            if (!m_focusedOnOrig)
            {
                if (app.m_docSel == null)
                {
                    // With no compared document selected, runs are styled without comparison
                    // options, so no pair highlighting is applied.
                    span.SetRunStyles(null);
                }
                else
                {
                    span.SetRunStyles(app.m_opts);
                }
                if (dlg.isModified)
                {
                    // The evaluated word count is the base of every percentage, so it is
                    // recomputed before anything is shown.
                    app.m_doc.Words = app.m_doc.CountWords(app.m_opts);
                    EvalDocPrompt.Text = string.Format(Properties.Resources.EvalDocInfoFmt, app.m_doc.FileName, app.m_doc.Words);
                    // Every compared document was measured against the old text, so all of them,
                    // and the total, become stale.
                    InvalidateAllDocs();
                    ShowTotalPercentage();
                    if (app.m_docSel != null)
                    {
                        ShowSelectedPercentage();
                    }
                }
            }
            else
            {
                span.SetRunStyles(app.m_opts);
                if (dlg.isModified)
                {
                    // Only this pair and the total depend on the edited compared sentence; the
                    // other compared documents keep their results.
                    app.m_docSel.Invalidate();
                    ShowSelectedPercentage();
                    if (app.m_doc != null)
                    {
                        app.m_doc.Invalidate();
                        ShowTotalPercentage();
                    }
                }
            }
        }

        private void IgnoreQuoteCheckBox_CheckChanged(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            // IsChecked is nullable; an indeterminate state counts as unchecked.
            if (IgnoreQuoteCheckBox.IsChecked == true)
            {
                app.m_opts.IgnoreQuotation = true;
            }
            else
            {
                app.m_opts.IgnoreQuotation = false;
            }

            // 待比对文档集都无效，需要重新比对
            InvalidateAllDocs();

            if (app.m_doc != null)
            {
                // The evaluated word count depends on the option, so it is recounted before the
                // percentages are shown again.
                app.m_doc.Words = app.m_doc.CountWords(app.m_opts);
                EvalDocPrompt.Text = string.Format(Properties.Resources.EvalDocInfoFmt, app.m_doc.FileName, app.m_doc.Words);
                ShowTotalPercentage();
            }

            if (app.m_docSel != null)
            {
                ShowSelectedPercentage();
            }
        }

        private void IgnoreRefCheckBox_CheckChanged(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            if (IgnoreRefCheckBox.IsChecked == true)
            {
                // Works like the quotation option, but for references.
                app.m_opts.IgnoreReference = true;
            }
            else
            {
                app.m_opts.IgnoreReference = false;
            }

            // 待比对文档集都无效，需要重新比对
            InvalidateAllDocs();

            if (app.m_doc != null)
            {
                app.m_doc.Words = app.m_doc.CountWords(app.m_opts);
                EvalDocPrompt.Text = string.Format(Properties.Resources.EvalDocInfoFmt, app.m_doc.FileName, app.m_doc.Words);
                ShowTotalPercentage();
            }

            if (app.m_docSel != null)
            {
                ShowSelectedPercentage();
            }
        }

        /// <summary>
        /// Marks the evaluated document and every compared document stale, so the next comparison
        /// redoes them all. It does not redraw anything; callers refresh the labels themselves.
        /// </summary>
        private void InvalidateAllDocs()
        {
            App app = Application.Current as App;

            // 待评估文档 无效，需要重新比对
            if (app.m_doc != null)
            {
                app.m_doc.Invalidate();
            }
            
            // 待比对文档集都无效，需要重新比对
            for (int i = 0; i < MaxOriginals; ++i)
            {
                if (app.m_orig[i] != null)
                {
                    app.m_orig[i].Invalidate();
                }
            }
        }

        private void DocSrcListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            App app = Application.Current as App;
            // SelectedItem is null when the selection is cleared, for example when entries are
            // removed or the list is rebuilt by sorting.
            DocumentForEval doc = DocSrcListView.SelectedItem as DocumentForEval;
            if (doc == null)
            {
                // 取消选定
                if (app.m_doc != null)
                {
                    app.m_doc.ShowCommonWords(null);
                }
                // The prompt replaces the right pane only if it shows a document; the dashboard is
                // left as it is.
                if (m_viewSelected)
                {
                    ShowComparedDocPrompt();
                }
            }
            else if (!doc.Equals(app.m_docSel))
            {
                app.m_docSel = doc;
                ShowSelectedPercentage();
                ShowSelectedDocContents(true);
            }
        }

        private void ChangeViewButton_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            // Switches from the document view to the dashboard, or back again.
            if (m_viewSelected)
            {
                if (app.m_doc != null)
                {
                    app.m_doc.ShowCommonWords(null);
                    ShowDashboard();
                }
                else
                {
                    // With no evaluated document there is no dashboard; the evaluated pane returns
                    // to its prompt and the flag is cleared, so the next Tab shows the selected
                    // document again.
                    ShowEvaluatedDocPrompt();
                    m_viewSelected = false;
                }
            }
            else
            {
                if (app.m_docSel != null)
                {
                    // Returning to the document view re-renders the selected document with
                    // highlights.
                    ShowSelectedDocContents(true);
                }
            }
        }

        private void CompareDocsButton_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            // A comparison needs an evaluated document and at least one compared document.
            if (app.m_doc == null)
            {
                return;
            }

            if (m_srcList.Count == 0)
            {
                return;
            }

            // Only one comparison runs at a time; m_worker keeps the last worker so its IsBusy can
            // be checked here and by the report handlers.
            if (m_worker != null && m_worker.IsBusy)
            {
                return;
            }

            // 检查是否所有比对文档都已经有效
            bool needComp = false;
            // The worker is started only if some compared document is stale; once all are valid,
            // only a message is shown.
            for (int i = 0; i < MaxOriginals; ++i)
            {
                if (app.m_orig[i] != null && !app.m_orig[i].IsValid)
                {
                    needComp = true;
                    break;
                }
            }

            if (!needComp)
            {
                MessageLabel.Text = Properties.Resources.ComparisonUnnecessary;
                return;
            }

            // 创建比对任务
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.WorkerReportsProgress = true;
            // DoWork runs on a pool thread. ProgressChanged and RunWorkerCompleted are raised on
            // the UI thread that started the worker, which is why those handlers may touch
            // controls.
            worker.DoWork += DoComparisons;
            worker.ProgressChanged += ReportComparisonProgress;
            worker.RunWorkerCompleted += ComparisonsCompleted;
            m_worker = worker;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// This event handler is where the actual,
        /// potentially time-consuming work is done.
        /// </summary>
        private void DoComparisons(object sender, DoWorkEventArgs e)
        {
            // Get the BackgroundWorker that raised this event.
            BackgroundWorker worker = sender as BackgroundWorker;
            App app = Application.Current as App;
            // Cleared before the scan, so progress events raised before the first stale document
            // do not name a document.
            m_curOrigIndex = -1;

            // Slots are visited in order; cancellation is checked once per slot, between
            // documents.
            for (int i = 0; i < MaxOriginals; ++i)
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                if (app.m_orig[i] != null && !app.m_orig[i].IsValid)
                {
                    // Each document gets its own options object carrying its own slot index, so
                    // the run does not depend on the shared app.m_opts.DocIndex, which the UI can
                    // change meanwhile.
                    EvaluationOptions opts = new EvaluationOptions();
                    opts.IgnoreQuotation = app.m_opts.IgnoreQuotation;
                    opts.IgnoreReference = app.m_opts.IgnoreReference;
                    opts.DocIndex = app.m_orig[i].DocIndex;

                    m_curOrigIndex = i;
                    SimilarityEvaluator engine = new SimilarityEvaluator(opts);
                    // This method reports no progress itself; ReportComparisonProgress is raised
                    // only through the worker given to the evaluator.
                    engine.Worker = worker;
                    app.m_orig[i].CommonWords = engine.Evaluate(app.m_orig[i], app.m_doc);
                    // The percentage is taken against the evaluated document's word count; 45
                    // common words out of 300 gives 4500 / 300 = 15.
                    app.m_orig[i].Percentage = app.m_orig[i].CommonWords * 100 / app.m_doc.Words;
                    app.m_orig[i].BackupCurrentResults();

                    // 待评估文档无效之前都不必再次比较
                    app.m_doc.ClearModifiedFlags(opts.DocIndex);
                }
            }
        }

        /// <summary>
        /// This event handler updates the progress bar.
        /// </summary>
        private void ReportComparisonProgress(object sender, ProgressChangedEventArgs e)
        {
            // m_curOrigIndex is -1 until the worker reaches its first stale document; until then
            // only the bar moves.
            if (m_curOrigIndex != -1)
            {
                App app = Application.Current as App;
                MessageLabel.Text = string.Format(Properties.Resources.ComparingWithDoc, app.m_orig[m_curOrigIndex].FileName);
            }
            
            this.CompareProgBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// This event handler deals with the results of the background operation.
        /// </summary>
        private void ComparisonsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancelled and failed runs only report in the status line; the totals and views are
            // left as they were.
            if (e.Cancelled)
                MessageLabel.Text = Properties.Resources.Cancelled;
            else if (e.Error != null)
                MessageLabel.Text = e.Error.Message;
            else
            {
                App app = Application.Current as App;

                // 待评估文档结果无效时，要根据各比对结果重新算一下总的百分比。
                if (!app.m_doc.IsValid)
                {
                    // The total is recomputed from all compared documents, integer-truncated in
                    // the same way as each individual percentage.
                    app.m_doc.CommonWords = app.m_doc.CountTotalCommonWords(app.m_opts);
                    app.m_doc.Percentage = app.m_doc.CommonWords * 100 / app.m_doc.Words;
                }

                ShowTotalPercentage();
                ShowSelectedPercentage();

                app.m_counter.Increase(DateTime.Today.Year, DateTime.Today.Month);  // 统计评估本监测机构评估下来的次数
                // Highlights are cleared and the dashboard is shown, so the finished run opens on
                // the summary sorted by similarity.
                app.m_doc.ShowCommonWords(null);
                ShowDashboard();
                // Replaces the Ready text that ShowDashboard writes.
                MessageLabel.Text = Properties.Resources.ComparisonCompleted;
            }
        }

        private void ManualCompareButton_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            // Manual comparison needs both an evaluated and a selected compared document;
            // otherwise the button does nothing.
            if (app.m_doc == null)
            {
                return;
            }

            if (app.m_docSel == null)
            {
                return;
            }

            // Moves to the manual comparison page; this page's state lives on App, so it is still
            // there on return.
            NavigationService.Navigate(new ManualPage());
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the help address through the shell; any failure is shown in a message box.
                Process.Start(Properties.Resources.HelpUrl);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // 无论点按钮还是菜单项，都传入一个非空的sender。
        // 点按钮时 sender 是 SortBySimButton，弹出菜单。
        // 点菜单项时 sender 是 ContextMenu，e.Source 是被点的 MenuItem。
        private void SortBySimButton_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            // Stays 0, meaning sort by similarity, unless a menu item says otherwise.
            int sortItemIndex = 0; 

            // 点“比文档相似度”按钮，弹出菜单
            if (sender.Equals(SortBySimButton))
            {
                ContextMenu btnMenu = this.SortBySimButton.ContextMenu; 
                btnMenu.PlacementTarget = this.SortBySimButton;
                btnMenu.IsOpen = true;
                return;
            }

            // 点弹出菜单上的某菜单项
            if (sender is ContextMenu)
            {
                ContextMenu menu = sender as ContextMenu;
                MenuItem item = e.Source as MenuItem;
                // IndexOf returns -1 if e.Source is not an item of this menu; none of the sort
                // branches then run, so the list is rebuilt in slot order.
                sortItemIndex = menu.Items.IndexOf(item);
            }

            // 怕万一有漏排序项（因为AddHandler触发的侧面影响），兼容性，不检查源了
            if (sortItemIndex > 2)
                return;

            // 只有菜单切换时才重排序列表
            List<DocumentForEval> tmpList = new List<DocumentForEval>();
            for (int i = 0; i < MaxOriginals; ++i)
            {
                if (app.m_orig[i] != null)
                    tmpList.Add(app.m_orig[i]);
            }

            // With zero or one document there is nothing to reorder.
            if (tmpList.Count <= 1) return;
            
            if (sortItemIndex == 0)
            {
                // Descending by percentage: the comparer y - x puts 80 before 35.
                tmpList.Sort((x, y) => y.Percentage - x.Percentage);    // 按相似度降序排序
            }
            else if (sortItemIndex == 1)
            {
                // Culture-sensitive and case-sensitive comparison of titles.
                tmpList.Sort((x, y) => string.Compare(x.Title, y.Title));   // 按文档标题排序
            }
            else if (sortItemIndex == 2)
            {
                tmpList.Sort((x, y) => string.Compare(x.FileName, y.FileName, true));   // 按文件名排序，忽略大小写
            }

            // Clearing the list raises SelectionChanged with no selection, which clears highlights
            // and may show the prompt; the block below restores the selection and view.
            m_srcList.Clear();
            foreach (DocumentForEval doc in tmpList)
                m_srcList.Add(doc);

            // The selection is restored only when the document view was showing; in dashboard view
            // the rebuilt list is left without a selection.
            if (m_viewSelected && app.m_docSel != null)
            {
                DocSrcListView.SelectedItem = app.m_docSel;
                DocSrcListView.ScrollIntoView(app.m_docSel);
                ShowSelectedPercentage();
                ShowSelectedDocContents(true);
            }
            
        }

        // 点按钮时 sender 是 SaveReportButton，弹出菜单；点菜单项时 sender 是 ContextMenu，e.Source 是被点的 MenuItem。
        private void SaveReportButton_Click(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            // 0 means the all-documents report; 1 and 2 are the individual Word and HTML reports.
            int menuItemIndex = 0; 
            // 点“保存报告”按钮，弹出菜单
            if (sender.Equals(SaveReportButton))
            {
                ContextMenu btnMenu = this.SaveReportButton.ContextMenu;
                btnMenu.PlacementTarget = this.SaveReportButton;
                btnMenu.IsOpen = true;

                return;
            }

            // 点弹出菜单上的某菜单项
            if (sender is ContextMenu)
            {
                ContextMenu menu = sender as ContextMenu;
                MenuItem item = e.Source as MenuItem;
                menuItemIndex = menu.Items.IndexOf(item);
            }
            // Indexes above 2 are ignored; -1 falls into the individual branch because it is not
            // 0.
            if (menuItemIndex > 2)
                return;

            if (app.m_doc == null)
            {
                return;
            }

            // A report needs an evaluated document and at least one compared document.
            if (m_srcList.Count == 0)
            {
                return;
            }

            if (menuItemIndex == 0)
            {
                if (!app.m_doc.IsValid)
                {
                    // The comparison runs on a BackgroundWorker, so this call returns at once. No
                    // report is built while it runs; saving again after it completes uses the new
                    // results.
                    CompareDocsButton_Click(null,null);
                }
                // Returns while a comparison is running, including one just started above; the
                // user must save again once it has finished.
                if (m_worker != null && m_worker.IsBusy)
                {
                    return;
                }

                // The Word file holds a summary page, then the full evaluated document, then one
                // side-by-side page for each compared document, in descending similarity.
                Forms.SaveFileDialog dlg = new Forms.SaveFileDialog();
                dlg.Filter = "MS Word files (*.docx)|*.docx";
                dlg.Title = Properties.Resources.SaveDocxAll;
                dlg.FileName = app.m_doc.ShortFileTitle + " - all reports";
                dlg.DefaultExt = ".docx";
                dlg.OverwritePrompt = true;
                if (dlg.ShowDialog() == Forms.DialogResult.OK)
                {
                    // 按相关性降序排序
                    List<DocumentForEval> tmpList = new List<DocumentForEval>();
                    for (int i = 0; i < MaxOriginals; ++i)
                    {
                        if (app.m_orig[i] != null)
                            tmpList.Add(app.m_orig[i]);
                    }
                    
                    if (tmpList.Count > 1)
                        tmpList.Sort((x, y) => y.Percentage - x.Percentage);

                    // 导出XWPFDocument
                    XWPFDocument xDoc = new XWPFDocument();

                    // page
                    CT_SectPr section = new CT_SectPr();
                    // pgSz values are in twentieths of a point, as WordprocessingML defines; width
                    // exceeds height for the landscape layout.
                    section.pgSz.orient = ST_PageOrientation.landscape;
                    section.pgSz.w = 16840;
                    section.pgSz.h = 11900;
                    xDoc.Document.body.sectPr = section;

                    // (page width-left margin-right margin)/2
                    ulong halfContentWidth = (section.pgSz.w - section.pgMar.left - section.pgMar.right) / 2;

                    // A summary of document comparison results.  “文档对比报告概览”
                    XWPFParagraph paragraph = xDoc.CreateParagraph();
                    XWPFRun run = paragraph.CreateRun();
                    run.SetText(Properties.Resources.SummaryOfEvaluation);
                    run.FontSize = 14;
                    run.IsBold = true;

                    // Evaluation results: 待评估文档.Words = abc（句）, 与比对文档共有文字.Words = XYZ 句,  以合作/比对文档文字为基准, 相似度为 10.99% //MainPage.ResultFmt1

                    string tmpStr = string.Format(Properties.Resources.ResultFmt1, app.m_doc.Words, app.m_doc.CommonWords, app.m_doc.Percentage);
                    paragraph = xDoc.CreateParagraph();
                    run = paragraph.CreateRun();
                    run.SetText(tmpStr);
                    run.FontSize = 12;
                    run.AddCarriageReturn();

                    paragraph = xDoc.CreateParagraph();
                    run = paragraph.CreateRun();                    
                    run.SetText(Properties.Resources.ComparedDocs);
                    run.FontSize = 14;
                    run.IsBold = true;

                    // 文档比对相似度结果 （挨个添加）
                    paragraph = xDoc.CreateParagraph();                   

                    // Every compared document gets one line in the same paragraph: bold
                    // similarity, a manual mark or spaces, and the title, then a carriage return.
                    foreach (DocumentForEval doc in tmpList)
                    {
                        run = paragraph.CreateRun();
                        run.SetText(doc.Similarity);
                        run.FontSize = 12;
                        run.IsBold = true;
                        
                        run = paragraph.CreateRun();
                        if(doc.IsManuallyCompared)
                        {
                            run.SetText(Properties.Resources.ManuallyCompared);
                        }
                        else
                        {
                            run.SetText("    ");
                        }

                        run.FontSize = 12;

                        run = paragraph.CreateRun();
                        run.SetText(doc.Title);
                        run.FontSize = 12;
                        run.AddCarriageReturn();
                    }

                    // evaluated doc path name
                    tmpStr = Properties.Resources.EvaluatedDoc + " (" + Properties.Resources.Similarity +" " + app.m_doc.Similarity + "): " + app.m_doc.Title;
                    // IsPageBreak starts the evaluated document on a new page.
                    paragraph = xDoc.CreateParagraph();
                    paragraph.IsPageBreak = true;
                    run = paragraph.CreateRun();
                    run.SetText(tmpStr);
                    run.FontSize = 12;
                    run.IsBold = true;
                    run.AddCarriageReturn();

                    DocxDocumentProvider docProvider = new DocxDocumentProvider(xDoc);

                    // Builds the whole evaluated document with no document index, unlike the
                    // per-pair cells below.
                    DocxDocumentBuilder builder = new DocxDocumentBuilder(app.m_doc);
                    builder.ToXWPFDocument(docProvider);

                    // individual report pages
                    foreach (DocumentForEval doc in tmpList)
                    {
                        
                        // Each compared document starts on a new page, with its heading and its
                        // ResultFmt2 line.
                        paragraph = xDoc.CreateParagraph();
                        paragraph.IsPageBreak = true;
                        run = paragraph.CreateRun();
                        run.SetText(Properties.Resources.ComparedDoc + ": " + doc.Title);
                        run.FontSize = 12;
                        run.IsBold = true;
                        run.AddCarriageReturn();

                        tmpStr = string.Format(Properties.Resources.ResultFmt2, app.m_doc.Words, doc.CommonWords, doc.Percentage);
                        paragraph = xDoc.CreateParagraph();
                        run = paragraph.CreateRun();
                        run.SetText(tmpStr);
                        run.FontSize = 12;
                        run.AddCarriageReturn();

                        // A table with 2 rows (path&titles+similarity, documents).
                        XWPFTable xTab = xDoc.CreateTable(2, 2);
                        xTab.SetColumnWidth(0, halfContentWidth);
                        xTab.SetColumnWidth(1, halfContentWidth);
                        // The same 80-unit margin is set on all four sides of the cells.
                        xTab.SetCellMargins(80, 80, 80, 80);

                        // 第1行为文件路径标题、相似度等
                        paragraph = xTab.GetRow(0).GetCell(0).Paragraphs[0];
                        tmpStr = Properties.Resources.EvaluatedDoc + " (" + Properties.Resources.Similarity +" " + doc.Similarity + ")";
                        if (doc.IsManuallyCompared)
                        {
                            tmpStr += Properties.Resources.ManuallyCompared;
                        }
                        run = paragraph.CreateRun();
                        run.SetText(tmpStr);                        
                        run.FontSize = 10;
                        run.IsBold = true;

                        paragraph = xTab.GetRow(0).GetCell(1).Paragraphs[0];
                        run = paragraph.CreateRun();
                        tmpStr = Properties.Resources.ComparedDoc;
                        if (doc.IsManuallyCompared)
                        {
                            tmpStr += Properties.Resources.UnderlinePrompt;
                        }
                        run.SetText(tmpStr);
                        run.FontSize = 10;
                        run.IsBold = true;

                        // 第2行为被比较的两个文档
                        DocxTableCellProvider cellProvider = new DocxTableCellProvider(xTab.GetRow(1).GetCell(0));
                        // Both cells use this document's slot index, so each side is rendered
                        // against this pair; the evaluated document goes on the left and the
                        // compared one on the right.
                        DocxDocumentBuilder evaluatedCellBuilder = new DocxDocumentBuilder(app.m_doc, doc.DocIndex);
                        evaluatedCellBuilder.ToXWPFDocument(cellProvider);

                        cellProvider = new DocxTableCellProvider(xTab.GetRow(1).GetCell(1));
                        DocxDocumentBuilder comparedCellBuilder = new DocxDocumentBuilder(doc, doc.DocIndex);
                        comparedCellBuilder.ToXWPFDocument(cellProvider);
                    }

                    try
                    {
                        // The file is written only after the whole document has been built; write
                        // errors are shown in a message box and in the status line.
                        FileStream fs = File.Create(dlg.FileName);
                        xDoc.Write(fs);
                        fs.Close();
                        MessageLabel.Text = Properties.Resources.ReportExported;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, Properties.Resources.SaveDocxAll);
                        MessageLabel.Text = ex.Message;
                    }
                }
            }
            else
            {
                // Individual reports describe the selected pair, so a selection is required.
                if (app.m_docSel == null)
                {
                    return;
                }

                if (!app.m_docSel.IsValid)
                {
                    // As with the full report, the comparison starts in the background and no
                    // report is built while it runs.
                    CompareDocsButton_Click(null, null);
                }
                // As with the full report, nothing is saved while a comparison is running.
                if (m_worker != null && m_worker.IsBusy)
                {
                    return;
                }

                Forms.SaveFileDialog dlg = new Forms.SaveFileDialog();
                dlg.OverwritePrompt = true;
                if (menuItemIndex == 1)
                {
                    dlg.Filter = "MS Word files (*.docx)|*.docx";
                    dlg.Title = Properties.Resources.SaveDocxIndividual;
                    // The default file name joins both short titles with "vs".
                    dlg.FileName = app.m_doc.ShortFileTitle + " vs " + app.m_docSel.ShortFileTitle;
                    dlg.DefaultExt = ".docx";
                    if (dlg.ShowDialog() == Forms.DialogResult.OK)
                    {
                        // 导出XWPFDocument
                        XWPFDocument xDoc = new XWPFDocument();

                        // page
                        CT_SectPr section = new CT_SectPr();
                        section.pgSz.orient = ST_PageOrientation.landscape;
                        section.pgSz.w = 16840;
                        section.pgSz.h = 11900;
                        xDoc.Document.body.sectPr = section;

                        // (page width-left margin-right margin)/2
                        ulong halfContentWidth = (section.pgSz.w - section.pgMar.left - section.pgMar.right) / 2;

                        // A single landscape page: the result line, then the same two-row table as
                        // one page of the full report.
                        string tmpStr = string.Format(Properties.Resources.ResultFmt2, app.m_doc.Words, app.m_docSel.CommonWords, app.m_docSel.Percentage);
                        XWPFRun run = xDoc.CreateParagraph().CreateRun();
                        run.SetText(tmpStr);
                        run.FontSize = 12;
                        run.AddCarriageReturn();

                        // A table with 2 rows (path&titles+similarity, documents).
                        XWPFTable xTab = xDoc.CreateTable(2, 2);
                        xTab.SetColumnWidth(0, halfContentWidth);
                        xTab.SetColumnWidth(1, halfContentWidth);
                        xTab.SetCellMargins(80, 80, 80, 80);

                        // 第1行为文件路径标题、相似度等
                        XWPFParagraph paragraph = xTab.GetRow(0).GetCell(0).Paragraphs[0];
                        tmpStr = Properties.Resources.EvaluatedDoc + " (" + Properties.Resources.Similarity + " " + app.m_docSel.Similarity + ")";
                        if (app.m_docSel.IsManuallyCompared)
                        {
                            tmpStr += Properties.Resources.ManuallyCompared;
                        }
                        XWPFRun tableRun = paragraph.CreateRun();                        
                        tableRun.SetText(tmpStr);
                        tableRun.FontSize = 10;
                        tableRun.IsBold = true;

                        paragraph = xTab.GetRow(0).GetCell(1).Paragraphs[0];
                        tableRun = paragraph.CreateRun();
                        tmpStr = Properties.Resources.ComparedDoc;
                        if (app.m_docSel.IsManuallyCompared)
                        {
                            tmpStr += Properties.Resources.UnderlinePrompt;
                        }
                        tableRun.SetText(tmpStr);
                        tableRun.FontSize = 10;
                        tableRun.IsBold = true;


                        // 第2行为被比较的两个文档
                        DocxTableCellProvider cellProvider = new DocxTableCellProvider(xTab.GetRow(1).GetCell(0));
                        // Uses app.m_opts.DocIndex, which ShowSelectedDocContents and
                        // AddSourceFiles set to the selected document's slot.
                        DocxDocumentBuilder evaluatedCellBuilder = new DocxDocumentBuilder(app.m_doc, app.m_opts.DocIndex);
                        evaluatedCellBuilder.ToXWPFDocument(cellProvider);

                        cellProvider = new DocxTableCellProvider(xTab.GetRow(1).GetCell(1));
                        DocxDocumentBuilder comparedCellBuilder = new DocxDocumentBuilder(app.m_docSel, app.m_opts.DocIndex);
                        comparedCellBuilder.ToXWPFDocument(cellProvider);

                        try
                        {
                            FileStream fs = File.Create(dlg.FileName);
                            xDoc.Write(fs);
                            fs.Close();
                            MessageLabel.Text = Properties.Resources.ReportExported;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message, Properties.Resources.SaveDocxIndividual);
                            MessageLabel.Text = ex.Message;
                        }
                    }
                }
                else if (menuItemIndex == 2)
                {
                    // The HTML report is built by CompareTableHtmlBuilder from the selected pair
                    // and the shared DocIndex.
                    dlg.Filter = "HTML files (*.html)|*.html";
                    dlg.Title = Properties.Resources.SaveHtmlIndividual;
                    dlg.FileName = app.m_doc.ShortFileTitle + " vs " + app.m_docSel.ShortFileTitle;
                    dlg.DefaultExt = ".html";
                    if (dlg.ShowDialog() == Forms.DialogResult.OK)
                    {
                        // This builder takes the compared document first and the evaluated one
                        // second.
                        CompareTableHtmlBuilder builder = new CompareTableHtmlBuilder(app.m_docSel, app.m_doc, app.m_opts.DocIndex);
                        string htmlStr = builder.ToString();
                        try
                        {
                            // Written as UTF-8, so non-ASCII text in both documents is kept.
                            File.WriteAllText(dlg.FileName, htmlStr, Encoding.UTF8);
                            MessageLabel.Text = Properties.Resources.ReportExported;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message, Properties.Resources.SaveHtmlIndividual);
                            MessageLabel.Text = ex.Message;
                        }
                    }
                }
            }
        }
    }
}
