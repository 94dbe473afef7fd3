/*
 * Shows a modal window whose Loaded event starts a background thread that downloads the document
 * to a temporary file, checks its hash and moves it to the requested path. The worker thread
 * starts an asynchronous WebClient download and waits until the completion handler sets volatile
 * flags that both threads share. Progress updates and the final DialogResult go back to the UI
 * thread through the Dispatcher. Download wires the Loaded handler and shows the window, so it is
 * the entry point.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using MineTro.DocumentMetadata;
using MineTro.Extensibility;
using MineTro.Utils;
using MineTro.Utils.IO;
using File = System.IO.File;
using MineTro.Utils.Security.Cryptography;

namespace MineTro.MainApplication.MapGallery
{
    /// <summary>
    /// Interaction logic for DownloadDocumentProgress.xaml
    /// </summary>
    public partial class DownloadDocumentProgress : Window
    {
        public DownloadDocumentProgress()
        {
            InitializeComponent();
        }

        WebClient wc;
        string filename;
        documentinfo _doc;
        /// <summary>
        /// These flags are written by the WebClient completion callback and polled by the worker
        /// thread, so they are volatile to keep their reads current.
        /// </summary>
        volatile bool _completed = false;
        volatile bool _cancelled = false;
        volatile Exception error;

        /// <summary>
        /// Blocks until the worker sets DialogResult: true only after a verified move, false on
        /// cancel or failure.
        /// </summary>
        public bool Download(documentinfo doc, string localFile)
        {
            this.filename = localFile;
            this._doc = doc;

            this.Title = String.Format(LocalizeStringExtension.Localize("Downloading: {0}"), doc.title);

            // Starting the thread on Loaded means the dialog is already showing when the worker
            // posts DialogResult back.
            this.Loaded += (sender, e) =>
                               {
                                   new System.Threading.Thread(() => DoDownload(doc, localFile)) { IsBackground = true}.Start();
                               };

            return ShowDialog().Value;
        }

        private void DoDownload(documentinfo doc, string localFile)
        {
            // Downloading into a temporary path leaves the target file untouched until the hash
            // has been checked.
            using(var tmp = new TemporaryFile())
            try
            {
                // DownloadFileFromHTTP resets its flags and deletes any partial file first, so a
                // repeated call through this helper starts clean.
                NetworkUtility.PerformNetworkAccessWithProxyAuthentication(x => DownloadFileFromHTTP(x, doc, tmp.Path), new Uri(doc.url));

                if (!_cancelled)
                {
                    CheckMD5Hash(tmp.Path);
                    // File.Move fails if the destination exists, so an older copy is removed
                    // first.
                    if (File.Exists(localFile)) File.Delete(localFile);
                    File.Move(tmp.Path, localFile);
                    this.Dispatcher.BeginInvoke(new Action(() => { DialogResult = true; }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new Action(() => { DialogResult = false; }));
                }
            }
            catch (Exception e)
            {
                // A hash mismatch or a rethrown download error ends up here and closes the dialog
                // with false after the message.
                this.Dispatcher.BeginInvoke(new Action(() =>
                                                           {
                                                               MessageBox.Show(string.Format(LocalizeStringExtension.Localize("Download failed: {0}"), e.Message));
                                                               DialogResult = false;
                                                           }));
            }
        }

        private object DownloadFileFromHTTP(NetworkCredential credential, documentinfo doc, string fileName)
        {
                _completed = false;
                error = null;


                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }


                wc = new WebClient();

                wc.Proxy.Credentials = credential;
                wc.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                wc.DownloadFileCompleted += new AsyncCompletedEventHandler(wc_DownloadFileCompleted);
                wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(_webClient_DownloadProgressChanged);
                wc.DownloadFileAsync(new Uri(doc.url), fileName);


                // Waits on the worker thread until wc_DownloadFileCompleted runs, so the UI thread
                // stays free to handle Cancel.
                while (!_completed)
                {
                    System.Threading.Thread.Sleep(1);
                }

                // Rethrows the asynchronous error on the worker thread so that the catch in
                // DoDownload reports it.
                if (error != null) throw error;


            return wc;
        }

        [DoNotObfuscate]
        void _webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                                                       {
                                                           // Avoids dividing by zero. For example, 512 of 2048
                                                           // bytes sets the bar to 25.
                                                           if (e.TotalBytesToReceive != 0)
                                                           {
                                                               progress.Value = ( (double) e.BytesReceived/
                                                                                  (double) e.TotalBytesToReceive)*100;
                                                           }
                                                       }));
        }

        [DoNotObfuscate]
        void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A cancellation is recorded apart from errors, so DoDownload closes with false and
            // shows no message.
            if (e.Cancelled) { _cancelled = true; }
            else if (e.Error != null) { error = e.Error; }
            _completed = true;
        }

        private void CheckMD5Hash(string fileAsString)
        {
            var hash = getSHA(fileAsString);
            // The comparison is an exact string match, so filehash must have the same format and
            // case as the result of SHA1.CreateHash.
            if (hash != _doc.filehash) throw new ApplicationException("Hash doesn't fit.");
        }

        private string getSHA(string filePath)
        {
            using(FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return SHA1.CreateHash(fs);
            }
        }

        [DoNotObfuscate]
        void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling makes the completion handler set _cancelled (or sets it here when no
            // client exists yet), which DoDownload checks after the wait.
            var client = wc;
            if (client != null) client.CancelAsync();
            else _cancelled = true;
        }
    }
}
