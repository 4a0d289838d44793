/*
 * Implements the application's main navigation window, which restores its saved position and size
 * and then runs a licence flow against the user object held by App. On first run, with no serial
 * number, it asks for one and installs it over the network, and it shuts the application down if
 * that is cancelled or fails. Later runs may start one asynchronous request, either identification
 * or version check, whose callback updates the status line, the stored dates and the counter data.
 * On closing, any request still pending is aborted, the counter file is written if it was
 * modified, and the dates and window bounds go back into Settings.
 */
using iTextSimilarity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace DocDiffPro
{
    public partial class MainWindow : NavigationWindow
    {
        /// <summary>
        /// Kept as a field so Window_Closing can abort the identification request if it is still
        /// running when the window closes.
        /// </summary>
        private HttpWebRequestHolder m_devIdentifier;
        /// <summary>
        /// Kept for the same reason as m_devIdentifier, but for the version-check request.
        /// </summary>
        private HttpWebRequestHolder m_verChecker;

        /// <summary>
        /// Holds a yyyy-MM-dd string, or empty if no date has been stored; it is loaded from
        /// Settings here and written back only in Window_Closing.
        /// </summary>
        public string m_lastIdentifyDate = string.Empty;
        public string m_lastCheckDate = string.Empty;

        public MainWindow()
        {
            InitializeComponent();
            this.Title = Properties.Resources.AppTitle;

            Navigating += new NavigatingCancelEventHandler(OnNavigating);

            var p = Properties.Settings.Default.WindowPos;
            Left = p.X;
            Top = p.Y;
            var z = Properties.Settings.Default.WindowSize;
            Width = z.Width;
            Height = z.Height;
            m_lastIdentifyDate = Properties.Settings.Default.LastIdentifyDate;
            m_lastCheckDate = Properties.Settings.Default.LastCheckDate;

            App app = App.Current as App;
            // An empty serial number means this is a first run: the serial must be entered and
            // installed online, so without internet access the application cannot continue.
            if (string.IsNullOrEmpty(app.m_user.SerialNum))
            {
                if (app.m_user.InternetIsAvailable)
                {
                    SerialNumDialog dlgSnInput = new SerialNumDialog();
                    var ret = dlgSnInput.ShowDialog();
                    // ShowDialog returns false when the dialog is cancelled; the return after
                    // Shutdown stops the rest of the constructor from running.
                    if (ret == false)
                    {
                        app.Shutdown(1);
                        return;
                    }
                    else if (!app.m_user.NetworkInstall(dlgSnInput.SerialNum))
                    {
                        MessageBox.Show(app.m_user.LastError, Properties.Resources.AppTitle);
                        app.Shutdown(1);
                        return;
                    }
                    // Installation counts as both an identification and a version check, so
                    // neither request runs again until its interval has passed.
                    string today = DateTime.Now.ToString("yyyy-MM-dd");
                    m_lastIdentifyDate = today;
                    m_lastCheckDate = today;

                    app.m_user.Save();
                    app.m_user.SaveIni();
                    app.SetStatusMessage(Properties.Resources.CurVersion + app.m_myVer + "   "
                        + Properties.Resources.SnCreateTime + app.m_user.CreateTime   + "   "
                        + Properties.Resources.SnValidDate + app.m_user.ValidDate);
                }
                else
                {
                    MessageBox.Show(Properties.Resources.InternetUnavailable, Properties.Resources.AppTitle);
                    app.Shutdown(1);
                    return;
                }
            }
            else
            {
                if (app.m_user.InternetIsAvailable)
                {
                    if (!string.IsNullOrEmpty(app.m_user.CreateTime))
                    {
                        app.SetStatusMessage(Properties.Resources.CurVersion + app.m_myVer + "   "
                            + Properties.Resources.SnCreateTime + app.m_user.CreateTime + "   "
                            + Properties.Resources.SnValidDate + app.m_user.ValidDate);
                    }
                    // The stored date is parsed as midnight of that day, so the interval counts
                    // from the start of that day: six days later, one second past midnight,
                    // TotalDays is just over 6 and identification is required.
                    if (!string.IsNullOrEmpty(m_lastIdentifyDate))
                    {
                        DateTime d = DateTime.ParseExact(m_lastIdentifyDate, "yyyy-MM-dd", null);
                        TimeSpan s = DateTime.Now.Subtract(d);
                        if (s.TotalDays > 6)
                        {
                            app.m_requireIdentify = true;
                        }
                    }
                    if (!string.IsNullOrEmpty(app.m_user.ValidDate))
                    {
                        // Adding a day makes the valid date usable through its whole last day;
                        // identification is required only from midnight of the following day.
                        DateTime e = DateTime.ParseExact(app.m_user.ValidDate, "yyyy-MM-dd", null);
                        e = e.AddDays(1);
                        if (DateTime.Compare(e, DateTime.Now) < 0) {
                            app.m_requireIdentify = true;
                        }
                    }

                    if (!string.IsNullOrEmpty(m_lastCheckDate))
                    {
                        // The same midnight rule applies here as for identification: a version
                        // check is due once 29 days have passed since the start of the last check
                        // day.
                        DateTime d = DateTime.ParseExact(m_lastCheckDate, "yyyy-MM-dd", null);
                        TimeSpan s = DateTime.Now.Subtract(d);
                        if (s.TotalDays > 29)
                        {
                            app.m_requireVerCheck = true;
                        }
                    }
                    // Identification takes priority, so when both are due only identification runs
                    // on this launch and the version check waits for a later start.
                    if (app.m_requireIdentify)
                    {
                        m_devIdentifier = app.m_user.CreateIdenficationRequest("df", app.m_counter);
                        if (m_devIdentifier != null)
                        {
                            m_devIdentifier.OnCompleted = new HttpWebRequestHolder.OnCompletedCallback(OnIdentificationCompleted);
                            // If the request cannot start, only the error is shown; the
                            // application keeps running and m_lastIdentifyDate stays unchanged, so
                            // identification is tried again on the next launch.
                            if (!m_devIdentifier.Begin())
                            {
                                app.SetStatusMessage(m_devIdentifier.ErrorMessage);
                            }
                        }
                        else
                        {
                            app.SetStatusMessage(app.m_user.LastError);
                            return;
                        }
                    }
                    else if (app.m_requireVerCheck)
                    {
                        m_verChecker = app.m_user.CreateVerCheckRequest();
                        if (m_verChecker != null)
                        {
                            m_verChecker.OnCompleted = new HttpWebRequestHolder.OnCompletedCallback(OnVerCheckCompleted);
                            if (!m_verChecker.Begin())
                            {
                                app.SetStatusMessage(m_verChecker.ErrorMessage);
                            }
                        }
                        else
                        {
                            app.SetStatusMessage(app.m_user.LastError);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refresh navigation is cancelled so the current page is not reloaded and its state kept,
        /// and Forward so a manual compare page once left is not shown again stale.
        /// </summary>
        private void OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.NavigationMode == NavigationMode.Refresh || e.NavigationMode == NavigationMode.Forward)
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Callback for the identification request; the response, if there is one, is read and
        /// closed before the IsDone test so the connection is released even when the window has
        /// already aborted the request.
        /// </summary>
        public void OnIdentificationCompleted(object obj)
        {
            App app = App.Current as App;
            HttpWebRequestHolder h = (HttpWebRequestHolder)obj;
            string r = h.ResponseData.ToString();
            // ResponseData is read into r before this close.
            if (h.Response != null) h.Response.Close();
            if (!h.IsDone)
            {
                if (h.ResponseStatus == HttpStatusCode.OK)
                {
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    // The code assumes the keys msg, msg_zh, verified and upload are present, and
                    // reads create_time and valid_date only when they exist.
                    var d = js.Deserialize<Dictionary<string, object>>(r);

                    // The Chinese message is shown only when the current thread's culture is
                    // Chinese; every other culture gets msg.
                    if(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.Equals("zh"))
                    {
                        app.SetStatusMessage((string)d["msg_zh"]);
                    }
                    else
                    {
                        app.SetStatusMessage((string)d["msg"]);
                    }

                    if (((string)d["verified"]).Equals("true"))
                    {
                        // The date is updated only when verification succeeds, so a failed or
                        // unreachable identification leaves the six-day interval expired and it is
                        // tried again on the next launch.
                        m_lastIdentifyDate = DateTime.Now.ToString("yyyy-MM-dd");
                        if (d.ContainsKey("create_time"))
                        {
                            app.m_user.CreateTime = string.Copy((string)d["create_time"]);
                        }
                        if (d.ContainsKey("valid_date"))
                        {
                            app.m_user.ValidDate = string.Copy((string)d["valid_date"]);
                        }
                        app.m_user.SaveIni();

                        // Once the server reports that the uploaded counter data was received, the
                        // local counts and their file are discarded. Clearing IsModified stops
                        // Window_Closing from writing the file again.
                        if (((string)d["upload"]).Equals("success"))
                        {
                            app.m_counter.Items.Clear();
                            app.m_counter.IsModified = false;
                            string p = System.IO.Path.Combine(app.m_user.DataDir, "DocDiff.ini");
                            File.Delete(p);
                        }
                    }
                    else
                    {
                        // Clearing the serial number and saving means the next start takes the
                        // first-run path and asks for a serial number again.
                        app.m_user.SerialNum = string.Empty;
                        app.m_user.Save();
                        MessageBox.Show(Properties.Resources.IdentificationFailed, Properties.Resources.AppTitle);
                    }
                }
                else
                {
                    app.SetStatusMessage(h.ErrorMessage);
                }
            }
        }

        public void OnVerCheckCompleted(object obj)
        {
            App app = App.Current as App;
            // This is set before the IsDone and status checks, so even an aborted or failed check
            // restarts the 29-day interval.
            m_lastCheckDate = DateTime.Now.ToString("yyyy-MM-dd");
            HttpWebRequestHolder h = (HttpWebRequestHolder)obj;
            string r = h.ResponseData.ToString();
            if (h.Response != null) h.Response.Close();
            if (!h.IsDone)
            {
                if (h.ResponseStatus == HttpStatusCode.OK)
                {
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    // The response is read dynamically and needs string values under ver and date.
                    dynamic d = js.Deserialize<Object>(r);
                    string v = (string)d["ver"];
                    string t = (string)d["date"];
                    // Any version string that differs from the running one is reported as newer;
                    // no ordering comparison is made.
                    if (!v.Equals(app.m_myVer))
                    {
                        app.SetStatusMessage(Properties.Resources.NewerVersionFound + v + " (" + Properties.Resources.ReleaseDate + t + ")");
                        MessageBox.Show(app.m_startupMsg);
                    }
                    else
                    {
                        app.SetStatusMessage(Properties.Resources.AlreadyLatestVer);
                    }
                }
                else
                {
                    app.SetStatusMessage(h.ErrorMessage);
                }
            }
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Marking the holder done after aborting makes its completion callback skip processing
            // if it still fires.
            if (m_devIdentifier != null && !m_devIdentifier.IsDone && m_devIdentifier.Request != null)
            {
                m_devIdentifier.Request.Abort();
                m_devIdentifier.IsDone = true;
            }
            if (m_verChecker != null && !m_verChecker.IsDone && m_verChecker.Request != null)
            {
                m_verChecker.Request.Abort();
                m_verChecker.IsDone = true;
            }
            App app = App.Current as App;
            // The counter data is written only if it changed since it was loaded or last cleared;
            // a failed write is reported but does not stop the window from closing.
            if (app.m_counter.IsModified)
            {
                string p = System.IO.Path.Combine(app.m_user.DataDir, "DocDiff.ini");
                if (!app.m_counter.WriteFile(p))
                {
                    MessageBox.Show(app.m_counter.LastError, "DocDiff.ini");
                }
            }
            Properties.Settings.Default.LastIdentifyDate = m_lastIdentifyDate;
            Properties.Settings.Default.LastCheckDate = m_lastCheckDate;
            // When the window is maximized or minimized, Left, Top, Width and Height describe that
            // state, so RestoreBounds is used to save the normal-state bounds that the constructor
            // restores.
            if (WindowState == WindowState.Normal) {
                Properties.Settings.Default.WindowPos = new System.Drawing.Point((int)Left, (int)Top);
                Properties.Settings.Default.WindowSize = new System.Drawing.Size((int)Width, (int)Height);
            }
            else {
                var p = RestoreBounds;
                Properties.Settings.Default.WindowPos = new System.Drawing.Point((int)p.Left, (int)p.Top);
                Properties.Settings.Default.WindowSize = new System.Drawing.Size((int)p.Size.Width, (int)p.Size.Height);
            }
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Key presses are passed on only to MainPage or ManualPage; any other page content does
        /// not receive them.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (NavigationService.Content.GetType() == typeof(MainPage))
            {
                (NavigationService.Content as MainPage).OnKeyDown(sender, e);
            }
            else if (NavigationService.Content.GetType() == typeof(ManualPage))
            {
                (NavigationService.Content as ManualPage).OnKeyDown(sender, e);
            }
        }
    }
}
