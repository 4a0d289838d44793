/*
 * Modal dialog that shows a license agreement and collects a serial number. The constructor loads
 * the agreement as a XAML FlowDocument from the executable's folder, using the zh-TW subfolder
 * when the current culture's language is Chinese. OK accepts only a non-blank trimmed entry, which
 * is then exposed through SerialNum, while Cancel returns false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;

namespace DocDiffPro
{
    public partial class SerialNumDialog : Window
    {
        private string m_serialNum = string.Empty;

        public string SerialNum
        {
            get { return m_serialNum; }
        }
        public SerialNumDialog()
        {
            InitializeComponent();

            string exeDir = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            string agreement = exeDir + "\\Agreement.xaml";

            if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.Equals("zh"))
            {
                agreement = exeDir + "\\zh-TW\\Agreement.xaml";
            }

            try
            {
                string xaml = File.ReadAllText(agreement);
                StringReader stringReader = new StringReader(xaml);
                XmlReader reader = XmlReader.Create(stringReader);
                FlowDocument agreementDoc = (FlowDocument)XamlReader.Load(reader);

                AgreementDoc.Document = agreementDoc;
            }
            catch (Exception ex)
            {
                // A read or parse error puts its message in the dialog's label in place of the
                // agreement; the dialog remains usable.
                MessageLabel.Text = ex.Message;
            }
        }

        private void SerialNumTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a completely empty box is highlighted. Whitespace clears the highlight, but OK
            // still rejects it after trimming.
            if (SerialNumTextBox.Text == "")
            {
                SerialNumTextBox.Background = new SolidColorBrush(Colors.Salmon);
            }
            else
            {
                SerialNumTextBox.Background = null;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            m_serialNum = SerialNumTextBox.Text.Trim();
            if (string.IsNullOrEmpty(m_serialNum))
            {
                MessageLabel.Text = Properties.Resources.PleaseInputSerialNum;
                return;
            }
            // Setting DialogResult on a window opened with ShowDialog closes it and returns this
            // value to the caller.
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
