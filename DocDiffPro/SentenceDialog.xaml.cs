/*
 * Edits the flags of one Sentence that the caller assigns to the public sentence field before
 * showing the window: Window_Loaded copies its text and four flags into the controls, and OK
 * writes the checkbox states back.
 */
using iTextSimilarity;
using System.Windows;
using System.Windows.Controls;

namespace DocDiffPro
{
    /// <summary>
    /// SentenceDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SentenceDialog : Window
    {
        public Sentence sentence = null;
        bool m_isModified = false;
        /// <summary>
        /// True after OK only if the quotation, reference or ignore flag changed; the heading flag
        /// never sets it.
        /// </summary>
        public bool isModified
        {
            get { return m_isModified; }
        }

        public SentenceDialog()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With no sentence assigned, the controls keep their XAML defaults.
            if (sentence == null) return;

            SentenceStrLabel.Text = sentence.ToString();
            HeadingCheckBox.IsChecked = sentence.isHeading;
            QuotationCheckBox.IsChecked = sentence.isQuotation;
            ReferenceCheckBox.IsChecked = sentence.isReference;
            IgnoreAlwaysCheckBox.IsChecked = sentence.isIgnored;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Heading is copied without comparison, so changing only Heading leaves isModified
            // false.
            sentence.isHeading = (HeadingCheckBox.IsChecked == true);

            // Comparing with true maps an indeterminate null checkbox state to false.
            bool isQuotation = (QuotationCheckBox.IsChecked == true);
            bool isReference = (ReferenceCheckBox.IsChecked == true);
            bool isIgnored = (IgnoreAlwaysCheckBox.IsChecked == true);

            if (sentence.isQuotation != isQuotation)
            {
                sentence.isQuotation = isQuotation;
                m_isModified= true;
            }
            if (sentence.isReference != isReference)
            {
                sentence.isReference = isReference;
                m_isModified = true;
            }
            if (sentence.isIgnored != isIgnored)
            {
                sentence.isIgnored = isIgnored;
                m_isModified = true;
            }

            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
