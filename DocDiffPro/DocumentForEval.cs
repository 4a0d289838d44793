/*
 * Wraps a document from the similarity library with the state that one comparison view needs: file
 * naming, a word count, a percentage with a validity flag, and the WPF objects that render its
 * sentences. A percentage of -1 means no result yet. The Similarity display string is rebuilt from
 * the percentage and the validity flag, and each change to either raises PropertyChanged for
 * Similarity. ToFlowDocument builds the rendered paragraphs, and ShowCommonWords restyles them
 * from the options. ResetDocumentStatus clears comparison marks and returns the document to the
 * no-result state, while BackupCurrentResults snapshots the current marks and counts.
 */
using System;
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Media;

namespace DocDiffPro
{
    public class DocumentForEval : iTextSimilarity.Document, INotifyPropertyChanged
    {
        public SentenceSpan SelectedSpan;
        public int DocIndex;
        /// <summary>
        /// The Unedited fields are the snapshot taken by BackupCurrentResults.
        /// </summary>
        public int CommonWordsUnedited;
        public int PercentageUnedited;
        /// <summary>
        /// When true, Invalidate leaves the validity flag untouched.
        /// </summary>
        public bool IsManuallyCompared = false;

        private string m_pathName = string.Empty;
        private string m_fileName = string.Empty;
        private string m_fileTitle = string.Empty;
        /// <summary>
        /// -1 marks that no result has been computed; m_isValid records whether the result is
        /// current.
        /// </summary>
        private int m_percentage = -1;
        private bool m_isValid = false;

        public string Title { get; set; }
        public int Words { get; set; }
        public int CommonWords { get; set; }
        public string PathName
        {
            get
            {
                return m_pathName;
            }
            set
            {
                // Example: for a path ending in report.final.docx, FileName becomes
                // report.final.docx and ShortFileTitle becomes report.final.
                m_pathName = value;
                m_fileName = System.IO.Path.GetFileName(m_pathName);
                m_fileTitle = System.IO.Path.GetFileNameWithoutExtension(m_pathName);
                // Titles longer than 110 characters are cut to their first 110.
                if (m_fileTitle.Length > 110)
                {
                    m_fileTitle = m_fileTitle.Substring(0, 110);
                }
            }
        }
        public string FileName
        {
            get
            {
                return m_fileName;
            }
        }
        public string ShortFileTitle
        {
            get
            {
                return m_fileTitle;
            }
        }
        public int Percentage
        {
            get
            {
                return m_percentage;
            }
            set
            {
                // Any value other than -1 counts as a fresh result and is marked valid. The event
                // names Similarity, the text derived from this value.
                m_percentage = value;

                if (m_percentage == -1)
                {
                    m_isValid = false;
                }
                else
                {
                    m_isValid = true;
                }

                this.NotifyPropertyChanged("Similarity");
            }
        }
        public void Invalidate()
        {
            // Manually compared documents keep their validity flag, but the notification is still
            // raised so the text refreshes.
            if (!this.IsManuallyCompared)
            {
                m_isValid = false;
            }
            this.NotifyPropertyChanged("Similarity");
        }
        public bool IsValid
        {
            get
            {
                return m_isValid;
            }
        }
        public string Similarity
        {
            get
            {
                // With 42 stored, the text is "42%" when valid and "* 42%" when stale; -1 always
                // gives "?%".
                if (m_percentage == -1)
                {
                    return "?%";
                }
                string s = m_percentage.ToString() + "%";

                if (!m_isValid)
                {
                    return "* " + s;
                }
                return s;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public DocumentForEval()
        {
            this.Title = string.Empty;
            this.Words = 0;
            this.CommonWords = 0;
        }

        public DocumentForEval(string text)
            : base(text)
        {
            this.Title = string.Empty;
            this.Words = 0;
            this.CommonWords = 0;
        }

        public void BackupCurrentResults()
        {
            // Besides the counts, each token's commonFlag is copied to commonFlagBak and its
            // modifiedFlag is zeroed, so later edits start from this snapshot.
            this.CommonWordsUnedited = this.CommonWords;
            this.PercentageUnedited = m_percentage;
            foreach (iTextSimilarity.Sentence s in this.sentences)
            {
                foreach (iTextSimilarity.Token t in s.tokens)
                {
                    t.commonFlagBak = t.commonFlag;
                    t.modifiedFlag = 0;
                }
            }
        }
        public void ToFlowDocument(FlowDocument flowDoc)
        {
            bool isHeading = false;
            // The rebuild discards the old spans, so any remembered selection is dropped.
            SelectedSpan = null;

            flowDoc.Blocks.Clear();

            Paragraph para = new Paragraph();
            flowDoc.Blocks.Add(para);

            foreach (iTextSimilarity.Sentence s in this.sentences)
            {
                // A change between heading and body text starts a new paragraph unless the current
                // one is still empty. Example: body A, then heading B with carryReturn, then body
                // C. A goes in paragraph 1 and B in paragraph 2; the carryReturn opens paragraph
                // 3, which C reuses because it is empty.
                if (s.isHeading != isHeading)
                {
                    if (para.Inlines.Count > 0)
                    {
                        para = new Paragraph();
                        flowDoc.Blocks.Add(para);
                    }
                    isHeading = s.isHeading;
                }

                SentenceSpan ss = new SentenceSpan(s);
                ss.SetSpanStyle();
                ss.Para = para;
                para.Inlines.Add(ss);
                // A sentence marked carryReturn ends its paragraph, so the next sentence starts a
                // fresh one.
                if (s.carryReturn)
                {
                    para = new Paragraph();
                    flowDoc.Blocks.Add(para);
                }
            }
        }
        public void ShowCommonWords(iTextSimilarity.EvaluationOptions opts)
        {
            foreach (iTextSimilarity.Sentence s in this.sentences)
            {
                // Sentences without a SentenceSpan in visualObj are skipped.
                SentenceSpan ss = s.visualObj as SentenceSpan;
                if (ss != null)
                {
                    ss.SetRunStyles(opts);
                }
            }
        }
        public void ResetDocumentStatus()
        {
            foreach (iTextSimilarity.Sentence s in this.sentences)
            {
                s.copiedby = null;
                // All 64 SES slots of each sentence are cleared.
                for (int j = 0; j < 64; j++)
                {
                    s.SES[j] = null;
                }
                SentenceSpan ss = s.visualObj as SentenceSpan;
                if (ss != null)
                {
                    // Token flags and colours are reset only for sentences that have a
                    // SentenceSpan. Each token Run gets its span's foreground back, which removes
                    // the common-word colouring.
                    foreach (iTextSimilarity.Token t in s.tokens)
                    {
                        t.commonFlag = 0;

                        Run r = t.visualObj as Run;
                        if (r != null)
                        {
                            r.Foreground = ss.Foreground;
                        }
                    }
                }
            }
            if (this.SelectedSpan != null)
            {
                this.SelectedSpan.Background = Brushes.Transparent;
            }
            this.CommonWords = 0;
            // The fields are set directly rather than through Percentage, so only the single
            // notification below is raised.
            this.m_percentage = -1;
            this.m_isValid = false;

            this.NotifyPropertyChanged("Similarity");
        }
    }
}
