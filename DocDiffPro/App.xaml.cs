/*
 * Sets up the application and loads documents. OnStartup reads the assembly version into a status
 * string and loads the user identity. It then loads the usage counter from the identity's data
 * directory, turns command-line switches into evaluation options and flags, and collects every
 * other argument as a file path. LoadFile picks a loader by file extension, prompts for PDF
 * passwords when needed, and finishes each loaded document with its title, path and a word count
 * taken under the current options. SetStatusMessage keeps the latest message and pushes it to the
 * main page's label once a page is attached.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Markup;

namespace DocDiffPro
{
    public partial class App : Application
    {
        public DocumentForEval m_doc;
        public DocumentForEval m_docSel;
        /// <summary>
        /// Fixed array of 64 slots; each element stays null until something assigns it.
        /// </summary>
        public DocumentForEval[] m_orig = new DocumentForEval[64];

        /// <summary>
        /// OnStartup changes these options from command-line switches, and LoadFile passes them to
        /// CountWords, so word counts follow those switches.
        /// </summary>
        public iTextSimilarity.EvaluationOptions m_opts = new iTextSimilarity.EvaluationOptions();
        public iTextSimilarity.Identity m_user = new iTextSimilarity.Identity();
        public iTextSimilarity.UsageCounter m_counter = new iTextSimilarity.UsageCounter();
        public StringCollection m_fileList = new StringCollection();
        public string m_startupMsg = string.Empty;
        public string m_myVer = string.Empty;
        public bool m_requireIdentify = false;
        public bool m_requireVerCheck = false;
        public MainPage m_mainPage = null;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            m_myVer = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            m_startupMsg = DocDiffPro.Properties.Resources.CurVersion + m_myVer;

            // A failed identity load is fatal: the error is shown and the application exits with
            // code 1 before any counter or argument is read.
            if (!m_user.LoadOrCreate())
            {
                MessageBox.Show(m_user.LastError, DocDiffPro.Properties.Resources.AppTitle);
                Shutdown(1);
                return;
            }

            string iniPathName = Path.Combine(m_user.DataDir, "DocDiff.ini");
            // A counter file that fails to load only produces a warning; startup continues with
            // the counter as it stands.
            if (!m_counter.LoadFile(iniPathName))
            {
                MessageBox.Show(m_counter.LastError, "DocDiff.ini");
            }

            string[] args = Environment.GetCommandLineArgs();
            // Index 0 of GetCommandLineArgs is the executable path, so parsing starts at 1.
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i].Equals("-en"))
                {
                    // The -en switch forces US English for formatting and resources. It also
                    // overrides the default Language of every FrameworkElement so that bindings
                    // format with that culture.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                    FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                        new FrameworkPropertyMetadata(
                        XmlLanguage.GetLanguage(
                        CultureInfo.CurrentCulture.IetfLanguageTag)));
                }
                else if (args[i].Equals("-quotoff"))
                {
                    m_opts.IgnoreQuotation = false;
                }
                else if (args[i].Equals("-refoff"))
                {
                    m_opts.IgnoreReference = false;
                }
                else if (args[i].Equals("-identify"))
                {
                    m_requireIdentify = true;
                }
                else if (args[i].Equals("-verchk"))
                {
                    m_requireVerCheck = true;
                }
                else
                {
                    // Switches are compared case-sensitively, so an unknown or differently cased
                    // switch is taken as a file path; paths keep their command-line order.
                    m_fileList.Add(args[i]);
                }

            }
        }
        public void SetStatusMessage(string str)
        {
            // The message is stored even when no page is attached yet.
            m_startupMsg = str;
            if (m_mainPage != null)
            {
                // Web request callbacks call this from a thread-pool thread, so the label is set on
                // the page's own thread.
                m_mainPage.Dispatcher.Invoke(() => m_mainPage.MessageLabel.Text = str);
            }
        }
        public DocumentForEval LoadFile(string pathName)
        {
            DocumentForEval doc = null;

            // Lower-casing lets names such as a.TXT or b.Pdf match. A path without an extension
            // yields an empty string and falls through to the unsupported branch.
            string extension = Path.GetExtension(pathName).ToLower();
            if (extension.Equals(".txt"))
            {
                string allText = string.Empty;
                try
                {
                    // A read failure is shown to the user and the method returns null rather than
                    // an empty document.
                    allText = File.ReadAllText(pathName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return null;
                }
                doc = new DocumentForEval(allText);
            }
            else if (extension.Equals(".doc"))
            {
                doc = new DocumentForEval();
                if (!iTextSimilarity.DocumentLoaderW2003.LoadFile(doc, pathName))
                {
                    MessageBox.Show(iTextSimilarity.DocumentLoaderW2003.LastError);
                    return null;
                }
            }
            else if (extension.Equals(".docx"))
            {
                doc = new DocumentForEval();
                if (!iTextSimilarity.DocumentLoaderW2007.LoadFile(doc, pathName))
                {
                    MessageBox.Show(iTextSimilarity.DocumentLoaderW2007.LastError);
                    return null;
                }
            }
            else if (extension.Equals(".pdf"))
            {
                doc = new DocumentForEval();
                // The first attempt uses an empty password, so an unprotected PDF opens without a
                // prompt.
                if (!iTextSimilarity.DocumentLoaderPdf.LoadFile(doc, pathName, string.Empty))
                {
                    string fileName = Path.GetFileName(pathName);
                    doc = null;
                    // Prompting repeats for as long as the loader reports a wrong password. If the
                    // first failure is of any other kind, the loop is skipped, doc stays null and
                    // the error is shown below.
                    while (iTextSimilarity.DocumentLoaderPdf.BadPasswordError) // file is password-protected
                    {
                        PdfPasswdDialog dialog = new PdfPasswdDialog();
                        dialog.Title = fileName;
                        bool? ok = dialog.ShowDialog();
                        // Cancelling the password dialog abandons the file without a further
                        // message.
                        if (ok == false)
                        {
                            return null;
                        }

                        doc = new DocumentForEval();
                        if (iTextSimilarity.DocumentLoaderPdf.LoadFile(doc, pathName, dialog.Passwd))
                        {
                            break;
                        }
                        else if (!iTextSimilarity.DocumentLoaderPdf.BadPasswordError)
                        {
                            doc = null;
                            break;
                        }
                    }
                    if (doc == null)
                    {
                        MessageBox.Show(iTextSimilarity.DocumentLoaderPdf.LastError);
                        return null;
                    }
                }
            }
            else
            {
                // An unsupported extension shows a message; doc stays null, so null is returned.
                MessageBox.Show(DocDiffPro.Properties.Resources.UnsupportedFormat);
            }

            // Only successfully loaded documents are finished here. Setting PathName also derives
            // FileName and ShortFileTitle.
            if (doc != null)
            {
                doc.Title = doc.FindTitle();
                doc.PathName = pathName;
                doc.Words = doc.CountWords(m_opts);
            }
            return doc;
        }
    }
}
