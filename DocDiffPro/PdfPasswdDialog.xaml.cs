/*
 * Modal password prompt: OK stores the password box contents in the public Passwd field and closes
 * with true only for a non-empty password; Cancel closes with false.
 */
using System.Windows;
using System.Windows.Controls;

namespace DocDiffPro
{
    /// <summary>
    /// PdfPasswdDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PdfPasswdDialog : Window
    {
        public string Passwd = string.Empty;

        public PdfPasswdDialog()
        {
            InitializeComponent();
        }


        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Passwd = PasswdTextBox.Password;

            // An empty entry leaves the dialog open.
            if (string.IsNullOrEmpty(Passwd))
                return;

            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
