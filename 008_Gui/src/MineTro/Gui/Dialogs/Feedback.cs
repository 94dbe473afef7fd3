/*
 * Collects feedback, defect and crash reports from the user, or builds an automatic error report,
 * and sends them over HTTP while a modal ProgressForm blocks the caller. The three window methods
 * show a FeedbackForm and, on OK, hand the message and files to PostInformation, which runs an
 * HttpPost on WorkerQueue.Shared and closes the progress dialog when PostCompleted fires. Crash
 * and automatic reports first flush the shared logger, copy its log file into a
 * TemporaryDirectory, list the loaded assemblies there, and zip that directory to a GUID-named
 * file in the system temp folder that is deleted once sending ends. SendAutomaticErrorReport
 * uploads the zip with WebClient instead of HttpPost and returns whether the upload succeeded.
 * Every public method catches exceptions, logs them and shows a message box instead of rethrowing.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Net;
using PowerGui;
using PowerGui.Controls;
using System.Web;
using ICSharpCode.SharpZipLib.Zip;
using System.Reflection;
using MineTro.Utils;
using MineTro.Utils.IO;
using MineTro.Utils.Logging;
using MineTro.Utils.Threading;
using MineTro.Utils.IO.Compression;

namespace MineTro.GUI.Dialogs
{
    public static class Feedback
    {
        /// <summary>
        /// Used by ShowFeedbackWindow, ShowDefectReportWindow and ShowCrashReportWindow; only
        /// SendAutomaticErrorReport uses DefectReportUrl.
        /// </summary>
        public const string FeedBackUrl = "http://reports.example/utils/feedback.php";
        public const string DefectReportUrl = "http://reports.example/utils/defectreport.php";

        /// <summary>
        /// Shows the form modally and posts only when it closes with OK; any other result sends
        /// nothing. PostInformation blocks until its progress dialog closes, so the form is
        /// disposed only after sending ends.
        /// </summary>
        public static void ShowFeedbackWindow()
        {
            try
            {
                using (FeedbackForm form = new FeedbackForm())
                {
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        PostInformation(FeedBackUrl, form.GetFeedbackMessage(), form.Attachments);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from the form or from PostInformation end here, so callers never see an
                // exception.
                Logger.Shared.Log(LogSeverity.Error, ex);

                MessageBoxEx.Show(MsgStr.CouldNotSendErrorReport);
            }
        }

        public static void ShowDefectReportWindow()
        {
            try
            {
                using (FeedbackForm form = new FeedbackForm())
                {
                    // Set before ShowDialog; after that the flow matches ShowFeedbackWindow.
                    form.IsDefect = true;

                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        PostInformation(FeedBackUrl, form.GetFeedbackMessage(), form.Attachments);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Shared.Log(LogSeverity.Error, ex);

                MessageBoxEx.Show(MsgStr.CouldNotSendErrorReport);
            }
        }

        public static void ShowCrashReportWindow()
        {
            try
            {
                using (FeedbackForm form = new FeedbackForm())
                {
                    form.IsDefect = true;

                    // make a temporary copy of the log
                    Logger.Shared.Flush();

                    // Everything in the report is gathered in this directory so that it can be
                    // zipped as one unit.
                    using (TemporaryDirectory tempDir = new TemporaryDirectory())
                    {
                        string dirPath = tempDir.Path;

                        string logFilePath = Logger.LogFilePath;
                        string tempLogFilePath = System.IO.Path.Combine(dirPath, "minetro.log");

                        // File.Copy throws if the log file is missing or the target exists; the
                        // outer catch then shows the error message and the form is never shown.
                        System.IO.File.Copy(logFilePath, tempLogFilePath);

                        // Prefills the form with the copy of the log; the user may change this
                        // list before pressing OK.
                        form.Attachments = new string[] { tempLogFilePath };

                        if (form.ShowDialog() == DialogResult.OK)
                        {
                            // copy files to temp location
                            string[] attchs = form.Attachments;
                            // user_message.txt is written only for a non-empty message; the
                            // message is also sent separately as the Feedback field.
                            if (!String.IsNullOrEmpty(form.Message))
                            {
                                // write message
                                string messageFilePath = System.IO.Path.Combine(dirPath, "user_message.txt");

                                System.IO.File.WriteAllText(messageFilePath, form.GetFeedbackMessage());
                            }
                            // Each attachment is copied into the report directory under its file
                            // name. Because File.Copy does not overwrite, two attachments that
                            // share a file name throw on the second copy, and the whole report
                            // fails through the outer catch.
                            foreach (string attch in attchs)
                            {
                                string destPath = System.IO.Path.Combine(dirPath, System.IO.Path.GetFileName(attch));
                                // The prefilled log copy already sits in dirPath, so its destPath
                                // equals its own path and it is skipped; attachments that no
                                // longer exist are skipped too.
                                if (destPath != attch && System.IO.File.Exists(attch))
                                    System.IO.File.Copy(attch, destPath);
                            }

                            // add information about environment
                            AddStdInfoToReport(dirPath);

                            // zip the directory into archive
                            string zipFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString() + ".zip");
                            // The archive is created in the system temp folder, not in dirPath, so
                            // Zip.Compress never reads the file it is writing. The finally block
                            // deletes it even when compressing or posting throws.
                            try
                            {
                                using (Stream stream = System.IO.File.Create(zipFilePath))
                                {
                                    Zip.Compress(dirPath, stream);
                                }

                                // post the report
                                PostInformation(FeedBackUrl, form.GetFeedbackMessage(), new string[] { zipFilePath });
                            }
                            finally
                            {
                                // Runs only after PostInformation returns, which happens once the
                                // progress dialog has closed.
                                System.IO.File.Delete(zipFilePath);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Shared.Log(LogSeverity.Error, ex);

                MessageBoxEx.Show(MsgStr.CouldNotSendErrorReport);
            }
        }

        /// <summary>
        /// Sends a report with no form. It returns true only when the upload finished with no error
        /// and was not cancelled; a cancelled or failed upload, or an exception while preparing it,
        /// returns false.
        /// </summary>
        public static bool SendAutomaticErrorReport()
        {
            try
            {
                // Captured by the completion delegate and read after the progress dialog closes.
                bool uploaded = false;

                // make a temporary copy of the log
                Logger.Shared.Flush();

                // The WebClient and the temporary directory are both disposed only after the
                // progress dialog has closed and the zip has been deleted.
                using (WebClient client = new WebClient())
                using (TemporaryDirectory tempDir = new TemporaryDirectory())
                {
                    string dirPath = tempDir.Path;

                    string logFilePath = Logger.LogFilePath;
                    string tempLogFilePath = System.IO.Path.Combine(dirPath, "minetro.log");

                    // As in ShowCrashReportWindow, a missing log file throws here and the method
                    // returns false after showing the error message.
                    System.IO.File.Copy(logFilePath, tempLogFilePath);

                    // add information about environment
                    AddStdInfoToReport(dirPath);

                    // zip the directory into archive
                    string zipFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString() + ".zip");
                    using (Stream stream = System.IO.File.Create(zipFilePath))
                    {
                        Zip.Compress(dirPath, stream);
                    }

                    UploadFileCompletedEventHandler handler = null;

                    try
                    {
                        // post the report
                        using (ProgressForm progress = new ProgressForm())
                        {
                            progress.StatusText = MsgStr.SendindReportToMineTro;

                            // UploadFileAsync sends the zip as an HTTP POST of multipart form data
                            // and returns at once; completion is reported through
                            // UploadFileCompleted.
                            client.UploadFileAsync(new Uri(DefectReportUrl), zipFilePath);

                            // The completion delegate records the result and closes the progress
                            // dialog. It may run on another thread, so Close is marshalled through
                            // Invoke when the dialog requires it.
                            client.UploadFileCompleted += handler = delegate(object sender, UploadFileCompletedEventArgs e)
                            {
                                // For example, a cancelled upload has Cancelled set, so uploaded
                                // stays false even though Error is null.
                                uploaded = e.Error == null && !e.Cancelled;
                                if (e.Error != null)
                                    Logger.Shared.Log(LogSeverity.Error, e.Error);

                                if (progress.InvokeRequired)
                                {
                                    progress.Invoke(new VoidTarget(delegate
                                        {
                                            progress.Close();
                                        }));
                                }
                                else
                                {
                                    progress.Close();
                                }
                            };

                            // Blocks until the completion delegate closes the dialog; the delegate
                            // passed here calls CancelAsync on the client, which still raises
                            // UploadFileCompleted with Cancelled set.
                            progress.ShowDialog(delegate
                            {
                                client.CancelAsync();
                            });
                        }
                    }
                    finally
                    {
                        System.IO.File.Delete(zipFilePath);
                    }
                }

                // Reads the value the completion delegate set; it stays false if that delegate
                // never ran.
                return uploaded;
            }
            catch (Exception ex)
            {
                Logger.Shared.Log(LogSeverity.Error, ex);

                MessageBoxEx.Show(MsgStr.CouldNotSendErrorReport);
            }

            return false;
        }

        /// <summary>
        /// Writes the full name of each assembly loaded in the current AppDomain, one per line, to
        /// loadedModules.txt in the report directory. An existing file of that name is overwritten.
        /// </summary>
        private static void AddStdInfoToReport(string reportDirPath)
        {
            using (StreamWriter writer = new StreamWriter(System.IO.Path.Combine(reportDirPath, "loadedModules.txt")))
            {
                Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();

                foreach (Assembly asm in asms)
                {
                    writer.WriteLine(asm.GetName().FullName);
                }
            }
        }

        /// <summary>
        /// Sends the message and files, and returns only after the progress dialog has closed. The
        /// completion delegate is attached before PostAsync starts the work, so a post that
        /// finishes quickly cannot raise PostCompleted before anyone listens.
        /// </summary>
        private static void PostInformation(string url, string message, string[] files)
        {
            HttpPost post = new HttpPost(url, message, files);

            EventHandler handler = null;

            using (ProgressForm progress = new ProgressForm())
            {
                progress.StatusText = MsgStr.SendindReportToMineTro;

                post.PostCompleted += handler = delegate(object sender, EventArgs e)
                {
                    // PostCompleted is raised on the worker thread, so Close is normally
                    // marshalled to the dialog's thread through Invoke.
                    if (progress.InvokeRequired)
                    {
                        progress.Invoke(new VoidTarget(delegate
                            {
                                progress.Close();
                            }));
                    }
                    else
                    {
                        progress.Close();
                    }
                };

                post.PostAsync();

                // The cancel delegate only sets the post's flag; the worker still reaches its
                // finally block and raises PostCompleted, and that is what closes this dialog.
                progress.ShowDialog(delegate
                {
                    post.Cancel();
                });
            }
        }

        /// <summary>
        /// Posts one application/x-www-form-urlencoded request that holds the message and every
        /// file, base64-encoded, on a WorkerQueue thread, and raises PostCompleted however the
        /// request ends.
        /// </summary>
        private class HttpPost
        {
            private string _url;
            private string _message;
            private string[] _files;

            public HttpPost(string url, string message, string[] files)
            {
                _url = url;
                _message = message;
                _files = files;

                // Gives StreamHelper.Copy a callback that reads the current cancel flag, so a
                // later call to Cancel is seen while copying.
                _cancelOperation = () => { return CancelOperation; };
            }

            public void PostAsync()
            {
                WorkerQueue.Shared.QueueWorkItem(o =>
                {
                    PostInternal();
                });
            }

            public event EventHandler PostCompleted;

            private CancelOperation _cancelOperation;

            /// <summary>
            /// Builds the whole body in memory, writes it and reads the response, checking the
            /// cancel flag after each copy.
            /// </summary>
            private void PostInternal()
            {
                try
                {
                    Logger.Shared.Log(LogSeverity.Info, MsgStr.SendindReportToMineTro);

                    HttpWebRequest req = WebRequest.CreateDefault(new Uri(_url)) as HttpWebRequest;

                    req.Method = "POST";

                    StringBuilder sb = new StringBuilder();
                    // The body starts with the Feedback field and then one field per file, each
                    // ending in '&', so the body always ends with an '&'.
                    sb.AppendFormat("Feedback={0}&", HttpUtility.UrlEncode(_message));

                    for (int i = 0; i < _files.Length; i++)
                    {
                        string filePath = _files[i];

                        byte[] bytes = System.IO.File.ReadAllBytes(filePath);

                        // The field name is "file{index}_" followed by the base64 of the file
                        // name's ASCII bytes, so a name with non-ASCII characters is sent with '?'
                        // in their place. The value is the base64 of the file's bytes; name and
                        // value are both URL-encoded, so base64 '+', '/' and '=' become percent
                        // escapes.
                        sb.AppendFormat("{0}={1}&",
                            HttpUtility.UrlEncode(String.Format("file{0}_{1}", i, Convert.ToBase64String(Encoding.ASCII.GetBytes(System.IO.Path.GetFileName(filePath))))),
                            HttpUtility.UrlEncode(Convert.ToBase64String(bytes)));
                    }

                    // UrlEncode and base64 produce only ASCII characters, so ASCII encoding keeps
                    // the body intact.
                    byte[] byteArray = Encoding.ASCII.GetBytes(sb.ToString());

                    req.ContentType = "application/x-www-form-urlencoded";
                    // ContentLength must be set before GetRequestStream is called; it is the exact
                    // length of the body written below.
                    req.ContentLength = byteArray.Length;

                    using (MemoryStream stream = new MemoryStream(byteArray))
                    {
                        using (Stream requestStream = req.GetRequestStream())
                        {
                            // A cancel stops the copy part way and returns before any response is
                            // requested; the finally block still raises PostCompleted.
                            StreamHelper.Copy(stream, requestStream, _cancelOperation);
                            if (CancelOperation)
                                return;
                        }
                    }

                    // GetResponse throws WebException for HTTP error statuses, and the catch below
                    // handles that case.
                    using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
                    using (MemoryStream ms = new MemoryStream())
                    {
                        StreamHelper.Copy(resp.GetResponseStream(), ms, _cancelOperation);
                        if (CancelOperation)
                            return;
                        byte[] respArr = ms.ToArray();
                    }
                }
                catch (WebException ex)
                {
                    // Only WebException is caught here. Other exceptions, such as an unreadable
                    // attachment in File.ReadAllBytes, leave PostInternal after the finally block
                    // has run.
                    Logger.Shared.Log(LogSeverity.Error, ex);

                    MessageBoxEx.Show(MsgStr.CouldNotSendErrorReport);
                }
                finally
                {
                    // Runs on success, cancel and error alike, so the waiting progress dialog
                    // always gets the signal to close.
                    if (PostCompleted != null)
                        PostCompleted(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// The UI thread writes this flag through Cancel and the worker thread reads it, so it
            /// is volatile.
            /// </summary>
            private volatile bool _cancel;

            public bool CancelOperation
            {
                get
                {
                    return _cancel;
                }
                private set
                {
                    _cancel = value;
                }
            }

            /// <summary>
            /// Sets only the flag; a blocking call that is already running, such as GetResponse, is
            /// not interrupted.
            /// </summary>
            public void Cancel()
            {
                CancelOperation = true;
            }
        }
    }
}
