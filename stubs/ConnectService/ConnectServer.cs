// Stand-in for the document sharing service that MineTro.Connect uploads documents to, which can't
// be had. It serves the service's three calls over HTTP on this machine, keeping the documents in
// memory: InitDatatransfer (sign in, check the space left, hand out an upload address, and offer the
// document already stored under the asked id), the upload itself (answered with the MD5 of what
// arrived) and FinishFileTransfer (store the upload with its title, description and tags, and give
// the address where it can be viewed). A user name is taken with the first password it comes with.
// Start: ConnectService.exe [prefix], the prefix defaulting to http://127.0.0.1:8732/connect/, the
// address that the ConnectServiceUrl setting of the program points at.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace ConnectService
{
    public class ConnectServer : IDisposable
    {
        public const string DefaultPrefix = "http://127.0.0.1:8732/connect/";

        /// <summary>
        /// Space each user has, in bytes.
        /// </summary>
        public const long Quota = 50L * 1024 * 1024;

        private class StoredDocument
        {
            public string Owner, Title, Desc, Tags, Name;
            public byte[] Data;
        }

        private class UploadSlot
        {
            public string Owner, Cid, Name;
            public byte[] Data;
        }

        private readonly string prefix;
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> passwords = new Dictionary<string, string>();
        private readonly Dictionary<string, StoredDocument> documents = new Dictionary<string, StoredDocument>();
        private readonly Dictionary<string, UploadSlot> uploads = new Dictionary<string, UploadSlot>();

        public ConnectServer(string prefix)
        {
            this.prefix = prefix;
            listener.Prefixes.Add(prefix);
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : DefaultPrefix;
            using (new ConnectServer(prefix))
            {
                Console.WriteLine("Document sharing service stand-in serving {0}; press Enter to stop.", prefix);
                Console.ReadLine();
            }
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return; // stopped
            }
            byte[] body;
            using (var memory = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
            string[] path = context.Request.Url.AbsolutePath.Substring(new Uri(prefix).AbsolutePath.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            byte[] answer;
            lock (documents)
                answer = Answer(context.Response, path, body);
            if (answer == null)
                context.Response.StatusCode = 404;
            else
                context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        private byte[] Answer(HttpListenerResponse response, string[] path, byte[] body)
        {
            if (path.Length == 0)
            {
                NameValueCollection form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
                XElement reply = form["InitDatatransfer"] != null ? InitTransfer(XElement.Parse(form["InitDatatransfer"]))
                               : form["FinishFileTransfer"] != null ? FinishTransfer(XElement.Parse(form["FinishFileTransfer"]))
                               : null;
                return reply == null ? null : Encoding.UTF8.GetBytes(reply.ToString());
            }
            UploadSlot slot;
            if (path.Length == 2 && path[0] == "upload" && uploads.TryGetValue(path[1], out slot))
            {
                slot.Data = body;
                using (MD5 md5 = MD5.Create())
                    response.Headers["Aperture-Entity-Content-MD5"] = string.Concat(md5.ComputeHash(body).Select(b => b.ToString("x2")));
                return new byte[0];
            }
            StoredDocument document;
            if (path.Length == 2 && path[0] == "view" && documents.TryGetValue(path[1], out document))
            {
                response.ContentType = "application/octet-stream";
                response.AddHeader("Content-Disposition", "attachment; filename=\"" + document.Name + "\"");
                return document.Data;
            }
            return null;
        }

        /// <summary>
        /// The user that the request's Authorization element names, or null when its password is wrong.
        /// </summary>
        private string SignIn(XElement request)
        {
            string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String((string)request.Element("Authorization") ?? "")).Split(new[] { ':' }, 2);
            if (pair.Length != 2 || pair[0].Length == 0 || pair[1].Length == 0)
                return null;
            string password;
            if (!passwords.TryGetValue(pair[0], out password))
                passwords[pair[0]] = password = pair[1];
            return password == pair[1] ? pair[0] : null;
        }

        private XElement InitTransfer(XElement request)
        {
            string user = SignIn(request);
            if (user == null)
                return Status("LOGIN_FAILED", new XElement("Error", "Wrong user name or password"));

            string name = (string)request.Element("Name");
            long used = documents.Values.Where(d => d.Owner == user).Sum(d => (long)d.Data.Length);
            if ((double)request.Element("FileSize") > Quota - used)
                return Status("LOW_SPACE", new XElement("Available", Quota - used));

            XElement reply = Status("OK", Details("DocDetails", user, Guid.NewGuid().ToString("N"), name, null));
            StoredDocument existing;
            string mergeCid = (string)request.Element("MergeTargetNMCID");
            if (mergeCid != null && documents.TryGetValue(mergeCid, out existing) && existing.Owner == user)
                reply.Add(Details("DerivedDocDetails", user, mergeCid, name, existing));
            return reply;
        }

        private XElement Details(string elementName, string user, string cid, string name, StoredDocument existing)
        {
            string uploadId = Guid.NewGuid().ToString("N");
            uploads[uploadId] = new UploadSlot { Owner = user, Cid = cid, Name = name };
            return new XElement(elementName,
                                new XElement("cid", cid),
                                new XElement("uploadid", prefix + "upload/" + uploadId),
                                new XElement("Title", existing == null ? null : existing.Title),
                                new XElement("Desc", existing == null ? null : existing.Desc),
                                new XElement("Tags", existing == null ? null : existing.Tags));
        }

        private XElement FinishTransfer(XElement request)
        {
            string user = SignIn(request);
            if (user == null)
                return Status("LOGIN_FAILED", new XElement("Error", "Wrong user name or password"));

            string cid = (string)request.Element("cid");
            KeyValuePair<string, UploadSlot> upload = uploads.FirstOrDefault(u => u.Value.Cid == cid && u.Value.Owner == user && u.Value.Data != null);
            if (upload.Value == null)
                return Status("ERROR", new XElement("Error", "Nothing was uploaded for " + cid));

            foreach (string id in uploads.Where(u => u.Value.Cid == cid).Select(u => u.Key).ToArray())
                uploads.Remove(id);
            documents[cid] = new StoredDocument
            {
                Owner = user,
                Name = upload.Value.Name,
                Data = upload.Value.Data,
                Title = (string)request.Element("Title"),
                Desc = (string)request.Element("Desc"),
                Tags = (string)request.Element("Tags")
            };
            return Status("OK", new XElement("ViewURI", prefix + "view/" + cid));
        }

        private static XElement Status(string status, XElement detail)
        {
            return new XElement("Response", new XElement("Status", status), detail);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
