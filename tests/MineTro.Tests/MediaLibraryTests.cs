using System;
using System.IO;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using MineTro.MediaLibrary;
using Xunit;

namespace MineTro.Tests
{
    // The media library's install and update job, run against a manifest served from a folder
    // (file:// URLs), installing into a temporary library folder.
    public class MediaLibraryTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "MediaLibraryTests-" + Guid.NewGuid().ToString("N"));

        public MediaLibraryTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "server", "library"));
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        string Publish(int version)
        {
            var server = Path.Combine(_dir, "server");
            File.WriteAllText(Path.Combine(server, "library", "shapes.manifest"),
                "<media-library xmlns='www.minetro.com' id='shapes' name='Shapes' version='" + version + "'><elements>" +
                "<element id='e1' type='Image' url='star.png'><categories><category>2</category></categories></element>" +
                "</elements></media-library>");
            File.WriteAllText(Path.Combine(server, "library", "shapes.xml"),
                "<media-library-translation xmlns='www.minetro.com'><TagsElement id='e1' tags='star;shape' /></media-library-translation>");
            new FastZip().CreateZip(Path.Combine(server, "shapes.zip"), Path.Combine(server, "library"), false, null);
            File.WriteAllText(Path.Combine(server, "manifest.xml"),
                "<media-library-manifest xmlns='www.minetro.com' id='all'><libraries>" +
                "<library id='shapes' name='Shapes' version='" + version + "' element-count='1' full-install-url='shapes.zip' full-install-size='3670016' />" +
                "</libraries></media-library-manifest>");
            return new Uri(Path.Combine(server, "manifest.xml")).AbsoluteUri;
        }

        static void Check(MediaLibraryInstallUpdateViewModel vm)
        {
            vm.CheckForUpdateAsync();
            Assert.True(SpinWait.SpinUntil(() => vm.Status != "Loading the list of libraries...", 10000));
        }

        [Fact]
        public void InstallsOfferedLibraryAndOffersItsNewerVersionAsUpdate()
        {
            var vm = new MediaLibraryInstallUpdateViewModel(Path.Combine(_dir, "libraries")) { ManifestUrl = Publish(1) };
            var updates = 0;
            vm.UpdateAvailable += delegate { updates++; };

            Check(vm);
            Assert.Null(vm.Status);
            var offered = Assert.Single(vm.Libraries);
            Assert.False(offered.IsUpdate);
            Assert.Equal(4, offered.SizeInMB);
            Assert.Equal("Shapes", offered.DisplayName);

            var installed = new ManualResetEvent(false);
            vm.InstallationComplete += delegate { installed.Set(); };
            vm.InstallAsync();
            Assert.True(installed.WaitOne(10000));
            var folder = Path.Combine(_dir, "libraries", "shapes");
            Assert.True(File.Exists(Path.Combine(folder, "shapes.manifest")));

            // The same version again is no longer offered.
            Check(vm);
            Assert.Equal("All libraries are installed.", vm.Status);
            Assert.Empty(vm.Libraries);
            Assert.Equal(0, updates);

            vm.ManifestUrl = Publish(2);
            Check(vm);
            Assert.True(Assert.Single(vm.Libraries).IsUpdate);
            Assert.Equal(1, updates);
            Assert.Equal("Shapes Update", vm.Libraries[0].DisplayName);
        }

        [Fact]
        public void UnreachableManifestOffersNothing()
        {
            var vm = new MediaLibraryInstallUpdateViewModel(_dir) { ManifestUrl = new Uri(Path.Combine(_dir, "missing.xml")).AbsoluteUri };
            Check(vm);
            Assert.Empty(vm.Libraries);
            Assert.Equal("The list of libraries could not be loaded.", vm.Status);
        }
    }
}
