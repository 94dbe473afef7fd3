using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using File = System.IO.File;
using Path = System.IO.Path;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using MineTro.Utils;
using MineTro.Utils.Security.Cryptography;
using MineTro.Utils.IO;
using MineTro.Utils.Logging;
using System.Xaml;
using MineTro.Common;

namespace MineTro.Connect
{
    /// <summary>
    /// Communicates with the document sharing service.
    /// </summary>
    public class TorneRo : WorkerBase
    {
        /// <summary>
        /// The service URI, from the ConnectServiceUrl app setting where one is given.
        /// </summary>
        private static readonly string ConnectUri = System.Configuration.ConfigurationManager.AppSettings["ConnectServiceUrl"] ?? "https://service.example/connect/";

        #region delegates
        /// <summary>
        /// Represents a method with no parameters and a return type.
        /// </summary>
        /// <typeparam name="T">Return type.</typeparam>
        public delegate T Func<T>();

        /// <summary>
        /// Represents a method with a parameter and return type.
        /// </summary>
        /// <typeparam name="T">
        /// Type of the method parameter.
        /// </typeparam>
        /// <typeparam name="K">Return type.</typeparam>
        public delegate K Func<T, K>(T obj);
        #endregion

        /// <summary>
        /// Represents a reference to a method that obtains login credentials from the user.
        /// </summary>
        private Func<KeyValuePair<string, string>> getCredentialsCB;

        /// <summary>
        /// Represents a reference to a method that obtains document metadata from the user.
        /// </summary>
        private Func<DocumentMetadata, DocumentMetadata> getDocDetailsCB;

        /// <summary>
        /// Represents a reference to a method that obtains the user's 
        /// decision as to how to handle a document collision.
        /// </summary>
        private Func<bool> docExistsCB;

        /// <summary>
        /// Status text shown while connecting.
        /// </summary>
        private string connectingStatus = "#Connect_Status_Connecting";

        /// <summary>
        /// Status text shown while uploading.
        /// </summary>
        private string uploadingStatus = "#DataManager_Status_UploadingFile";

        /// <summary>
        /// Error text shown when the upload fails.
        /// </summary>
        private string genericError = "#Connect_GenericError";

        /// <summary>
        /// Shows a dialog that uploads a document.
        /// </summary>
        /// <param name="owner">Owner window.</param>
        /// <param name="filePath">Document path.</param>
        /// <param name="connectId">Connect ID.</param>
        /// <returns>
        /// The connect ID used for the upload.
        /// </returns>
        public static string UploadDocument(Window owner, string filePath, string connectId)
        {
            // Create host window.
            Window dialog = new Window();
            Thread thread;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.Owner = owner;
            dialog.SizeToContent = SizeToContent.WidthAndHeight;
            dialog.ResizeMode = ResizeMode.NoResize;
            dialog.Title = "#Connect";
            dialog.Icon = owner.Icon;
            StatusControl statusControl = new StatusControl();

            // Create channel control.
            HostControl hostControl = new HostControl();
            hostControl.Margin = new Thickness(15);
            dialog.Content = hostControl;

            // Create login control.
            Login login = new Login();
            login.Margin = new Thickness(15);
            hostControl.Content = login;

            TorneRo connect = null;

            // Create instance of this class.
            connect = new TorneRo(
                    delegate()
                    {
                        string username = null;
                        string password = null;
                        AutoResetEvent mre = new AutoResetEvent(false);
                        ExtensionMethods.Send(dialog, new System.Action(delegate()
                        {
                            login.CommandBindings.Clear();
                            login.CommandBindings.Add(new CommandBinding(DialogCommands.OK, delegate(object sender, ExecutedRoutedEventArgs e)
                            {
                                username = login.Username;
                                password = login.Password;
                                hostControl.Content = statusControl;
                                mre.Set();
                            }));

                            hostControl.Content = login;
                            dialog.Activate();
                        }));

                        while (!mre.WaitOne(100) && !connect.IsCancelled);

                        return new KeyValuePair<string, string>(username, password);
                    },
                    delegate(DocumentMetadata metadata1)
                    {
                        string title = null;
                        string description = null;
                        string tags = null;
                        AutoResetEvent mre = new AutoResetEvent(false);
                        ExtensionMethods.Send(dialog, new System.Action(delegate()
                        {
                            DocumentDetails details = new DocumentDetails();
                            details.Title = metadata1.Title;
                            details.Description = metadata1.Description;
                            details.Tags = metadata1.Tags;

                            details.CommandBindings.Add(new CommandBinding(DialogCommands.OK, delegate(object sender, ExecutedRoutedEventArgs e)
                            {
                                title = details.Title;
                                description = details.Description;
                                tags = details.Tags;

                                hostControl.Content = statusControl;
                                mre.Set();
                            }));

                            hostControl.Content = details;
                            dialog.Activate();
                            CommandManager.InvalidateRequerySuggested();
                        }));

                        while (!mre.WaitOne(100) && !connect.IsCancelled);

                        return new DocumentMetadata
                                {
                                    Title = title,
                                    Description = description,
                                    Tags = tags
                                };
                    },
                    delegate()
                    {
                        bool result = false;
                        AutoResetEvent mre = new AutoResetEvent(false);
                        ExtensionMethods.Send(dialog, new System.Action(delegate()
                        {
                            UpdateOrNew updateOrNew = new UpdateOrNew();
                            updateOrNew.ReplaceDocument += delegate(object sender, EventArgs e)
                            {
                                dialog.Dispatcher.BeginInvoke(new System.Action(delegate()
                                {
                                    result = true;
                                    hostControl.Content = statusControl;
                                    mre.Set();
                                }));
                            };

                            updateOrNew.UploadAsNewDocument += delegate(object sender, EventArgs e)
                            {
                                result = false;
                                hostControl.Content = statusControl;
                                mre.Set();
                            };

                            hostControl.Content = updateOrNew;
                            dialog.Activate();
                        }));

                        while (!mre.WaitOne(100) && !connect.IsCancelled);

                        return result;
                    });

            // Set up event handlers.
            connect.StatusChanged += 
                    delegate(object sender, StatusEventArgs e)
                    {
                        hostControl.Dispatcher.BeginInvoke(new System.Action(delegate()
                        {
                            statusControl.IsIndeterminate = !e.IsProgressKnown;

                            statusControl.PercentageComplete = e.PercentageComplete;
                            statusControl.StatusText = e.Message;
                        }));
                    };

            connect.ErrorText += 
                    delegate(object sender, GenericEventArgs<string> e)
                    {
                        hostControl.Dispatcher.BeginInvoke(new System.Action(delegate()
                        {
                            hostControl.ErrorText = e.Value;
                        }));
                    };

            // Create thread.
            thread =
                    new Thread(
                        delegate()
                        {
                            try
                            {
                                // Do upload.
                                String result = connect.UploadDocument(ref connectId, filePath);

                                // Create upload result screen.
                                ExtensionMethods.Send(dialog, new System.Action(delegate()
                                {
                                    if (string.IsNullOrEmpty(result))
                                    {
                                        dialog.Close();
                                        return;
                                    }

                                    UploadFinished finished = new UploadFinished { TargetUri = result };
                                    finished.CommandBindings.Add(new CommandBinding(DialogCommands.OK, delegate(object sender, ExecutedRoutedEventArgs e2)
                                    {
                                        dialog.Close();
                                    }));

                                    hostControl.Content = finished;
                                }));
                            }
                            catch (TorneRoException ex)
                            {
                                ExtensionMethods.Send(dialog, new System.Action(delegate()
                                 {
                                     if (!string.IsNullOrEmpty(ex.UserMessage))
                                     {
                                         MessageBox.Show(ex.UserMessage);
                                     }

                                     if (ex.LogError)
                                     {
                                         Logger.Shared.Log(LogSeverity.Error, ex);
                                     }

                                     dialog.Close();
                                 }));
                            }
                            catch (Exception ex)
                            {
                                ExtensionMethods.Send(dialog, new System.Action(delegate()
                                {
                                    Logger.Shared.Log(LogSeverity.Error, ex);
                                    dialog.Close();
                                }));
                            }
                        });

            // Set up thread.
            thread.IsBackground = true;
            thread.Name = "Connect connect thread ";

            // Set up CanCancel menu item.
            dialog.CommandBindings.Add(new CommandBinding(DialogCommands.Cancel, delegate(object sender, ExecutedRoutedEventArgs e)
            { 
                connect.Cancel();
            }, delegate(object sender, CanExecuteRoutedEventArgs e)
            {
                e.CanExecute = connect.CanCancel;
            }));

            connect.CanCancelChanged += delegate(object o, EventArgs args)
            {
                CommandManager.InvalidateRequerySuggested();
            };

            // Start thread.
            thread.Start();

            // Show dialog.
            dialog.ShowDialog();

            connect.Cancel();

            return connectId;
        }

        /// <summary>
        /// Private constructor.
        /// <param name="getCredentials">
        /// Reference to method that obtains login credentials from the user.
        /// </param>
        /// <param name="getDocDetails">
        /// Reference to method that obtains document metadata from the user.
        /// </param>
        /// <param name="docExists">
        /// Reference to method that obtains the user's decision as to how
        /// to handle a document collision 
        /// </param>
        /// </summary>
        private TorneRo(
                Func<KeyValuePair<string, string>> getCredentials,
                Func<DocumentMetadata, DocumentMetadata> getDocDetails,
                Func<bool> docExists)
        {
            // Save function references.
            getCredentialsCB = getCredentials;
            getDocDetailsCB = getDocDetails;
            docExistsCB = docExists;

            // Set cancellability.
            CanCancel = true;
        }

        /// <summary>
        /// Uploads the document.
        /// </summary>
        /// <param name="connectId">Connect ID.</param>
        /// <param name="filePath">Document path.</param>
        /// <returns>String containing the URI where the user can view his uploaded document.</returns>
        private string UploadDocument(ref string connectId, string filePath)
        {
            OnStatusChanged(false, 0, LocalizeStringExtension.Localize(connectingStatus), null);
            try
            {
                // Callback for connect credentials request.
                OnStatusChanged(LocalizeStringExtension.Localize(connectingStatus));
                KeyValuePair<string, string> pwd = getCredentialsCB();
                OnErrorChanged(null);

                // Check if we should continue.
                if (IsCancelled)
                {
                    return null;
                }

                string user = pwd.Key;
                string pass = pwd.Value;

                // Make request into connect.
                FileInfo fInfo = new FileInfo(filePath);
                string response = InitUpload(connectId, fInfo.Name, fInfo.Length, user, pass);

                // Check if we should continue.
                if (IsCancelled)
                {
                    return null;
                }

                if (string.IsNullOrEmpty(response))
                {
                    Logger.Shared.Log(LogSeverity.Error, "{0}", String.Format("#DataManager_Error_DidNotReceiveValidResponse", "#Connect_ResponseInit"));
                    throw new TorneRoException(String.Format(LocalizeStringExtension.Localize("#DataManager_Error_DidNotReceiveValidResponse"), LocalizeStringExtension.Localize("#Connect_ResponseInit")));
                }

                // Parse response.
                try
                {
                    XElement result = XElement.Parse(response);
                    string status = result.Element("Status").GetValueOrDefault();
                    switch (status)
                    {
                        case "OK":
                            {
                                // Did the user specify a connect ID, but still have no file there?
                                string cIDtoUse = connectId;
                                XElement details = result.Element("DocDetails");
                                XElement actualDet = result.Element("DerivedDocDetails");
                                if (actualDet != null)
                                {
                                    // We need to ask the user if they want to change this (store for 
                                    // future uploads into this folder).
                                    if (docExistsCB())
                                    {
                                        // Ok, use the actual details.
                                        details = actualDet;
                                    }
                                    else
                                    {
                                        // Nope, set to null and use the details that was passed into the
                                        // connect.
                                        cIDtoUse = null;
                                    }
                                }

                                // Check if we should continue.
                                if (IsCancelled)
                                {
                                    return null;
                                }

                                // Callback for details request.
                                DocumentMetadata meta =
                                        new DocumentMetadata
                                        {
                                            Title =
                                                    details.Element("Title").GetValueOrDefault(),
                                            Description =
                                                        details.Element("Desc").GetValueOrDefault(),
                                            Tags =
                                                        details.Element("Tags").GetValueOrDefault()
                                        };

                                // use existing details if user not specified any
                                if (string.IsNullOrWhiteSpace(meta.Title))
                                {
                                    meta.Title = Path.GetFileNameWithoutExtension(filePath);
                                }

                                // Get generated connect Entity ID.
                                string genCID = details.Element("cid").Value;

                                // If user did not enter a connect Entity ID to use,
                                // use the auto-generated ID (required for creating new files based
                                // on name)
                                if (string.IsNullOrWhiteSpace(cIDtoUse))
                                {
                                    cIDtoUse = genCID;
                                }

                                // Get temporary document ID.
                                string tempDocID = details.Element("uploadid").Value;

                                // Check if we should continue.
                                if (IsCancelled)
                                {
                                    return null;
                                }

                                // Callback for details info.
                                meta = getDocDetailsCB(meta);

                                // Check if we should continue.
                                if (IsCancelled)
                                {
                                    return null;
                                }

                                OnStatusChanged(LocalizeStringExtension.Localize(uploadingStatus));

                                // Upload document.
                                string uploadRsp = UploadDocument(tempDocID, filePath);

                                // Check if we should continue.
                                if (IsCancelled)
                                {
                                    return null;
                                }

                                if (!string.IsNullOrWhiteSpace(uploadRsp))
                                {
                                    TorneRoException ex = new TorneRoException("Connect failed: " + uploadRsp);
                                    ex.UserMessage = string.Format(LocalizeStringExtension.Localize("#Connect_UploadError"), uploadRsp);
                                    throw ex;
                                }

                                // Check if we should continue.
                                if (IsCancelled)
                                {
                                    return null;
                                }

                                string title = meta.Title;
                                string desc = meta.Description;
                                string tags = meta.Tags;

                                // Do Finish Transferring call.
                                string committed = FinishUpload(user, pass, genCID, title, desc, tags);

                                // Check if we should continue.
                                if (IsCancelled)
                                {
                                    return null;
                                }

                                // Parse response.
                                XElement resp = XElement.Parse(committed);
                                string respStat = resp.Element("Status").GetValueOrDefault();
                                string respUri = resp.Element("ViewURI").GetValueOrDefault();

                                if (respStat != "OK" || string.IsNullOrWhiteSpace(respUri))
                                {
                                    TorneRoException ex = new TorneRoException("Connect submit of file failed: " + resp.Element("Error").GetValueOrDefault());
                                    ex.UserMessage = LocalizeStringExtension.Localize(genericError);
                                    throw ex;
                                }

                                // Update connect ID.
                                connectId = cIDtoUse;

                                return respUri;
                            }

                        case "LOW_SPACE":
                            {
                                double neededDocSize = new FileInfo(filePath).Length / 1024.0 / 1024.0;
                                double availDocSize = Converter.ToValue<double>(result.Element("Available").Value) / 1024 / 1024;

                                throw new TorneRoException
                                {
                                    UserMessage = LocalizeStringExtension.Localize("#Connect_Error_SpaceConstraints").FormatWith(neededDocSize, availDocSize),
                                    LogError = false
                                };
                            }

                        case "FILE_EXISTS":
                            OnErrorChanged(LocalizeStringExtension.Localize("#Connect_AddToExisting"));

                            return UploadDocument(ref connectId, filePath);

                        default:
                            throw new TorneRoException("Init Connect failed: " + result.Value)
                            {
                                UserMessage = LocalizeStringExtension.Localize(genericError)
                            };
                    }
                }
                catch (XmlException ex)
                {
                    throw new TorneRoException(LocalizeStringExtension.Localize("#Connect_InitInvalidResponse"), ex);
                }
            }
            catch (WebException ex)
            {
                if (IsCancelled)
                {
                    return null;
                }

                // Get detailed status.
                string statDesc = ex.Response != null ? ex.Response.Headers["Aperture-Error-Description"] : null;

                if (!string.IsNullOrWhiteSpace(statDesc))
                {
                    statDesc = statDesc.TrimStart(' ');
                    if (statDesc.Length > 3)
                    {
                        statDesc = statDesc.Substring(0, 3);
                    }

                    int statCode;
                    if (int.TryParse(statDesc, out statCode) && statCode >= 500 && statCode <= 599)
                    {
                        throw new TorneRoException(statDesc, ex)
                        {
                            UserMessage = LocalizeStringExtension.Localize("#Connect_Error_Server"),
                            LogError = false
                        };
                    }
                }

                string body = null;

                if (ex.Response != null)
                {
                    using (Stream respStream = ex.Response.GetResponseStream())
                    {
                        using (MemoryStream memStream = new MemoryStream())
                        {
                            StreamHelper.Copy(respStream, memStream);
                            body = Encoding.UTF8.GetString(memStream.ToArray());
                        }
                    }
                }

                body = body ?? ex.Message;

                throw new TorneRoException(body, ex)
                {
                    UserMessage = LocalizeStringExtension.Localize(genericError)
                };
            }
        }

        /// <summary>
        /// Type denoting machine-readable metadata for connect document.
        /// </summary>
        public class DocumentMetadata
        {
            /// <summary>
            /// Gets or sets document title.
            /// </summary>
            /// <value>Document title.</value>
            public string Title { get; set; }

            /// <summary>
            /// Gets or sets document description.
            /// </summary>
            /// <value>Document description.</value>
            public string Description { get; set; }

            /// <summary>
            /// Gets or sets document tags.
            /// </summary>
            /// <value>Document tags.</value>
            public string Tags { get; set; }
        }

        /// <summary>
        /// Clears two internal flags of the URI (path and query not canonical), so that its path
        /// and query are sent as they stand, without being unescaped.
        /// </summary>
        /// <param name="uri">URI to change.</param>
        private void ForceCanonicalPathAndQuery(Uri uri)
        {
            // Make sure the URI has been parsed.
            string pathAndQuery = uri.PathAndQuery;

            FieldInfo fieldInfo = typeof(Uri).GetField("m_Flags", BindingFlags.NonPublic | BindingFlags.Instance);
            ulong v = (ulong)fieldInfo.GetValue(uri);
            v &= ~0x30UL;
            fieldInfo.SetValue(uri, v);
        }

        /// <summary>
        /// Uploads the document.
        /// </summary>
        /// <param name="tempDocId">Temporary document Id.</param>
        /// <param name="filePath">File path.</param>
        /// <returns>Response text of the upload.</returns>
        private string UploadDocument(string tempDocId, string filePath)
        {
            Uri target = new Uri(tempDocId);
            ForceCanonicalPathAndQuery(target);

            return MineTro.Common.NetworkHelper.PerformNetworkAccessWithProxyAuthentication(delegate(NetworkCredential credentialCallback)
            {
                // Create connection.
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(target);
                req.Method = "POST";
                req.Credentials = credentialCallback;
                req.AllowWriteStreamBuffering = false;
                string fileMd5;

                // Set up progress reporting.
                using (FileStream fileStream = File.OpenRead(filePath))
                {
                    req.ContentLength = fileStream.Length;
                    fileMd5 = Md5.CreateHash(fileStream);
                    fileStream.Position = 0;

                    using (ReadProgressStream stream = new ReadProgressStream(fileStream))
                    {
                        stream.Progress +=
                                delegate(object sender, ReadProgressStream.ProgressStreamEventArgs args)
                                {
                                    if (args.ProgressPercentage - args.OldProgress >= 0.1)
                                    {
                                        OnStatusChanged(new StatusEventArgs(true, args.ProgressPercentage, LocalizeStringExtension.Localize(uploadingStatus), null));
                                    }
                                };

                        using (Stream reqStream = req.GetRequestStream())
                        {
                            StreamHelper.Copy(
                                    stream,
                                    reqStream,
                                    delegate()
                                    {
                                        return IsCancelled;
                                    });
                        }
                    }
                }

                // Check to see if we should abort.
                if (IsCancelled)
                {
                    return null;
                }

                WebResponse rsp = req.GetResponse();

                // Check to see if we should abort.
                if (IsCancelled)
                {
                    return null;
                }

                // Server end ready for clean up traffic etc...
                OnStatusChanged(false);

                string retMd5 = rsp.Headers["Aperture-Entity-Content-MD5"];

                // Check hash.
                if (!string.Equals(retMd5, fileMd5, StringComparison.OrdinalIgnoreCase))
                {
                    TorneRoException ex = new TorneRoException("#General_Exception_InvalidFileHash");
                    ex.UserMessage = LocalizeStringExtension.Localize("#Connect_FileHashError");
                    throw ex;
                }

                using (Stream responseStream = rsp.GetResponseStream())
                {
                    using (MemoryStream memStream = new MemoryStream())
                    {
                        StreamHelper.Copy(
                                responseStream,
                                memStream,
                                delegate()
                                {
                                    return IsCancelled;
                                });

                        return Encoding.UTF8.GetString(memStream.ToArray());
                    }
                }
            },
            target) as string;
        }

        /// <summary>
        /// Initiates an upload to the service.
        /// </summary>
        /// <param name="connectId">ID of associated entity.</param>
        /// <param name="fileName">Name of documented being uploaded.</param>
        /// <param name="fileSize">Size of document in bytes.</param>
        /// <param name="username">Username to log in to the service with.</param>
        /// <param name="password">Password to log in to the service with.</param>
        /// <returns>Response text from the service.</returns>
        private string InitUpload(string connectId, string fileName, double fileSize, string username, string password)
        {
            XElement doc = new XElement("InitFileTransfer");
            AddHeader(doc, username, password);

            if (!string.IsNullOrWhiteSpace(connectId))
            {
                doc.Add(new XElement("MergeTargetNMCID", connectId));
            }

            doc.Add(new XElement("Name", fileName));
            doc.Add(new XElement("FileSize", fileSize));

            string xml = doc.ToString();

            Uri uri = new Uri(ConnectUri);
            NameValueCollection context = new NameValueCollection();
            context["InitDatatransfer"] = xml;

            return UploadValuesToUri(uri, context);
        }

        /// <summary>
        /// Finish an upload to the service.
        /// </summary>
        /// <param name="username">Username to log in to the service with.</param>
        /// <param name="password">Password to log in to the service with.</param>
        /// <param name="connectId">ID of associated entity.</param>
        /// <param name="title">Title of document.</param>
        /// <param name="desc">Description of the document.</param>
        /// <param name="tags">Tags of the document.</param>
        /// <returns>Response text from the service.</returns>
        private string FinishUpload(string username, string password, string connectId, string title, string desc, string tags)
        {
            XElement doc = new XElement("FinishFileTransfer");
            AddHeader(doc, username, password);

            doc.Add(new XElement("cid", connectId));
            doc.Add(new XElement("Title", title));
            doc.Add(new XElement("Desc", desc));
            doc.Add(new XElement("Tags", tags));

            string xml = doc.ToString();

            return UploadValuesToUri(
                    new Uri(ConnectUri),
                    new NameValueCollection {{"FinishFileTransfer", xml}});
        }

        /// <summary>
        /// Uploads the values to URI.
        /// </summary>
        /// <param name="uri">URI.</param>
        /// <param name="collection">Collection.</param>
        /// <returns>Response text from the service.</returns>
        private string UploadValuesToUri(Uri uri, NameValueCollection collection)
        {
            return MineTro.Common.NetworkHelper.PerformNetworkAccessWithProxyAuthentication(delegate(NetworkCredential credentialCallback)
            {
                // Use browser proxy settings.
                using (WebClient client = new WebClient())
                {
                    AutoResetEvent mre = new AutoResetEvent(false);
                    byte[] result = null;
                    Exception exception = null;
                    UploadValuesCompletedEventHandler handler = null;

                    if (credentialCallback != null)
                    {
                        client.Proxy.Credentials = credentialCallback;
                    }
                    else
                    {
                        client.UseDefaultCredentials = true;
                    }

                    handler = delegate(object sender, UploadValuesCompletedEventArgs e)
                              {
                                  Exception error = e.Error;
                                  if (error != null)
                                  {
                                      exception = e.Error;
                                  }
                                  else
                                  {
                                      result = e.Result;
                                  }
                                  mre.Set();
                                  client.UploadValuesCompleted -= handler;
                              };

                    client.UploadValuesCompleted += handler;

                    client.UploadValuesAsync(uri, collection);

                    // wait for either cancel or response
                    while (!mre.WaitOne(100) && !IsCancelled);

                    // cancel operation
                    if (IsCancelled)
                    {
                        client.CancelAsync();
                    }

                    if (exception != null)
                    {
                        throw exception;
                    }

                    if (result != null)
                    {
                        return Encoding.UTF8.GetString(result);
                    }

                    return null;
                }
            },
            uri) as string;
        }

        /// <summary>
        /// Adds the header values to a request element.
        /// </summary>
        /// <param name="element">Request element.</param>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        private void AddHeader(XElement element, string username, string password)
        {
            // Setup base64 encoded credentials.
            string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", username, password)));

            element.Add(new XElement("Authorization", base64));
            element.Add(new XElement("Version", 2));
        }
    }
}
