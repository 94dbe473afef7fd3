using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Serialization;
using ConnectService;
using MineTro.Connect;
using MineTro.DocumentMetadata;
using Xunit;

namespace MineTro.Tests
{
    // TorneRo.UploadDocument(owner, file, id) asks its questions in a WPF dialog, which Mono can't
    // load, and runs the upload with three callbacks that stand for the dialog's steps. These tests
    // run that upload with answering callbacks, in a fresh AppDomain whose config points the
    // ConnectServiceUrl setting at the service stand-in on this machine.
    public class ConnectTests
    {
        static string ServiceUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return string.Format("http://127.0.0.1:{0}/connect/", port);
        }

        // Returns "view-address id" of the upload, or the name of the exception it ended with.
        static string Upload(string serviceUrl, string file, string connectId, string password, bool replace)
        {
            string config = Path.GetTempFileName();
            File.WriteAllText(config, "<configuration><appSettings><add key=\"ConnectServiceUrl\" value=\"" + serviceUrl + "\"/></appSettings></configuration>");
            var setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(ConnectTests).Assembly.Location), ConfigurationFile = config };
            AppDomain domain = AppDomain.CreateDomain("MineTro", null, setup);
            try
            {
                domain.SetData("args", new[] { file, connectId, password, replace.ToString() });
                domain.DoCallBack(RunUpload);
                return (string)domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        static void RunUpload()
        {
            var args = (string[])AppDomain.CurrentDomain.GetData("args");
            ConstructorInfo constructor = typeof(TorneRo).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).Single();
            Type[] callbacks = constructor.GetParameters().Select(p => p.ParameterType).ToArray();
            Func<KeyValuePair<string, string>> credentials = () => new KeyValuePair<string, string>("ann", args[2]);
            Func<TorneRo.DocumentMetadata, TorneRo.DocumentMetadata> details = m => new TorneRo.DocumentMetadata { Title = m.Title, Description = "Plans", Tags = "plan" };
            Func<bool> replace = () => bool.Parse(args[3]);
            object connect = constructor.Invoke(new object[] { credentials.Method.CreateDelegate(callbacks[0], credentials.Target),
                details.Method.CreateDelegate(callbacks[1], details.Target), replace.Method.CreateDelegate(callbacks[2], replace.Target) });
            MethodInfo upload = typeof(TorneRo).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance).Single(m => m.Name == "UploadDocument" && m.GetParameters()[0].ParameterType.IsByRef);
            var uploadArgs = new object[] { args[1], args[0] };
            try
            {
                AppDomain.CurrentDomain.SetData("result", upload.Invoke(connect, uploadArgs) + " " + uploadArgs[0]);
            }
            catch (TargetInvocationException ex)
            {
                AppDomain.CurrentDomain.SetData("result", ex.InnerException.GetType().Name);
            }
        }

        [Fact]
        public void AnUploadCanBeViewedAndLaterReplacedOrUploadedAsANewDocument()
        {
            string url = ServiceUrl(), file = Path.GetTempFileName();
            using (new ConnectServer(url))
            using (var web = new WebClient())
            {
                File.WriteAllText(file, "first");
                string[] first = Upload(url, file, null, "secret", false).Split(' ');
                Assert.StartsWith(url + "view/", first[0]);
                Assert.Equal("first", web.DownloadString(first[0]));

                File.WriteAllText(file, "second");
                string[] replaced = Upload(url, file, first[1], "secret", true).Split(' ');
                Assert.Equal(first, replaced);
                Assert.Equal("second", web.DownloadString(first[0]));

                string[] added = Upload(url, file, first[1], "secret", false).Split(' ');
                Assert.NotEqual(first[1], added[1]);
                Assert.Equal("second", web.DownloadString(first[0]));
            }
            File.Delete(file);
        }

        [Fact]
        public void AnUploadWithTheWrongPasswordIsRefused()
        {
            string url = ServiceUrl(), file = Path.GetTempFileName();
            using (new ConnectServer(url))
            {
                Upload(url, file, null, "secret", false);
                Assert.Equal("TorneRoException", Upload(url, file, null, "guess", false));
            }
            File.Delete(file);
        }

        // The template gallery indexes a folder's documents with GenerateMetadata; a run over
        // unchanged files reuses their old entries and keeps the manifest's version. A map's
        // thumbnail is drawn with WPF, which Mono lacks, so the document here holds no map.
        [Fact]
        public void ASecondIndexingOfUnchangedTemplatesWithAUrlCallbackKeepsTheManifestVersion()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), file = Path.Combine(root, "a.minetro");
            Directory.CreateDirectory(root);
            using (var stream = File.Create(file))
                new MineTro.Data.Document().SaveDocument(stream);
            Func<int> index = () => new MetadataGenerator(Path.Combine(root, "Metadata")) { GenerateFinalUrlCallback = (url, isImage) => "Templates/" + url }.GenerateMetadata(new[] { file }, root);

            Assert.Equal(1, index());
            Assert.Equal(1, index());
            Directory.Delete(root, true);
        }

        // The images of a template that left the folder go, though the callback stored their urls;
        // they lie under the entry's hash, as ProcessMap wrote them. The old manifest is written
        // here, since a map needs WPF.
        [Fact]
        public void IndexingWithAUrlCallbackDeletesTheImagesOfARemovedTemplate()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string[] images = { Path.Combine(folder, "H\\0.preview.bmp"), Path.Combine(folder, "H\\0.thumbnail.png") };
            Directory.CreateDirectory(Path.GetDirectoryName(images[0]));
            foreach (string image in images)
                File.WriteAllText(image, "");
            var old = new metadata { document = new[] { new documentinfo { url = "Templates/a.minetro", filehash = "H",
                map = new[] { new mapinfo { previewimage = "Templates/H\\0.preview.bmp", thumbnailurl = "Templates/H\\0.thumbnail.png" } } } } };
            using (var stream = File.Create(Path.Combine(folder, "manifest.xml")))
                new XmlSerializer(typeof(metadata)).Serialize(stream, old);

            new MetadataGenerator(folder) { GenerateFinalUrlCallback = (url, isImage) => "Templates/" + url }.GenerateMetadata(new string[0], folder);
            Assert.False(images.Any(File.Exists));
            Directory.Delete(folder, true);
        }
    }
}
