using System;
using System.IO;
using System.Linq;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Configuration;
using MineTro.Utils.Drawing;
using MineTro.Utils.Drawing.Drawing2D;
using MineTro.Utils.IO.Compression;
using MineTro.Utils.LicenseKey;
using Xunit;

namespace MineTro.Tests
{
    public class UtilsTests : IDisposable
    {
        // An object whose changes are undone through its own undo manager, as the document model's are.
        class Owner : IUndoSource
        {
            private readonly UndoManager _undoManager = new UndoManager();
            private string _name = "";

            public UndoManager UndoManager
            {
                get { return _undoManager; }
            }

            public string Name
            {
                get { return _name; }
                set
                {
                    var old = _name;
                    _name = value;
                    UndoManager.Add(this, () => Name = old);
                }
            }
        }

        readonly string _dir = Path.Combine(Path.GetTempPath(), "UtilsTests-" + Guid.NewGuid().ToString("N"));

        public UtilsTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        string MakeSourceFolder()
        {
            var source = Path.Combine(_dir, "source");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "first");
            File.WriteAllBytes(Path.Combine(source, "sub", "b.bin"), new byte[] { 0, 1, 2, 255 });
            return source;
        }

        [Fact]
        public void TarGzPackageRoundTrips()
        {
            var source = MakeSourceFolder();
            var package = Path.Combine(_dir, "package.tar.gz");
            using (var stream = File.Create(package))
                TarGz.Compress(source, stream);

            var target = Path.Combine(_dir, "target");
            using (var stream = File.OpenRead(package))
                TarGz.Decompress(stream, target);

            Assert.Equal("first", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, File.ReadAllBytes(Path.Combine(target, "sub", "b.bin")));
            using (var stream = File.OpenRead(package))
            using (var entry = TarGz.GetStream(stream, "sub/b.bin"))
                Assert.Equal(4, entry.Length);
        }

        [Fact]
        public void ZipPackageRoundTrips()
        {
            var source = MakeSourceFolder();
            var package = Path.Combine(_dir, "package.zip");
            using (var stream = File.Create(package))
                Zip.Compress(source, stream);

            var target = Path.Combine(_dir, "target");
            Zip.Extract(package, target);

            Assert.Equal("first", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, File.ReadAllBytes(Path.Combine(target, "sub", "b.bin")));
        }

        [Fact]
        public void SettingsAreWrittenAndReadBack()
        {
            var file = Path.Combine(_dir, "settings", "settings.xml");
            var settings = new ConfigurationProvider(file);
            settings.SetValue("Quality", 70);
            settings.SetValue("Language", "de");
            settings.Save();

            var reread = new ConfigurationProvider(file);
            Assert.Equal(70, reread.GetValue<int>("Quality", 0));
            Assert.Equal("de", reread.GetValue<string>("Language", "Default"));
            // A missing key gives the default, converted from its text when it is written as text.
            Assert.Equal(new System.Drawing.SizeF(4441, 2100), reread.GetValue<System.Drawing.SizeF>("CanvasSize", "4441, 2100"));
        }

        public class StoredSettings
        {
            public int Width;
            public string Name;
        }

        [Fact]
        public void SettingsObjectIsStoredAndLoadedBack()
        {
            var name = "UtilsTests-" + Guid.NewGuid().ToString("N") + ".xml";
            SettingsWriter.Save(name, new StoredSettings { Width = 640, Name = "main" });
            try
            {
                StoredSettings loaded;
                Assert.True(SettingsWriter.TryLoad(name, out loaded));
                Assert.Equal(640, loaded.Width);
                Assert.Equal("main", loaded.Name);
                Assert.False(SettingsWriter.TryLoad("UtilsTests-missing.xml", out loaded));
            }
            finally
            {
                SettingsWriter.GetStorage(SettingsScope.AppAndAssembly, typeof(StoredSettings)).DeleteFile(name);
            }
        }

        [Fact]
        public void GroupedChangeIsUndoneAndRedoneAsOne()
        {
            var owner = new Owner();
            owner.Name = "first";
            using (UndoManager.BeginGroup(owner, "rename"))
            {
                owner.Name = "second";
                owner.Name = "third";
            }
            Assert.Equal(2, owner.UndoManager.Undos.Count);

            owner.UndoManager.Undo();
            Assert.Equal("first", owner.Name);
            Assert.True(owner.UndoManager.CanRedo);

            owner.UndoManager.Redo();
            Assert.Equal("third", owner.Name);
            Assert.False(owner.UndoManager.CanRedo);

            // A new change after an undo drops the redo.
            owner.UndoManager.Undo();
            owner.Name = "other";
            Assert.False(owner.UndoManager.CanRedo);
        }

        [Fact]
        public void RollbackForgetsTheOpenGroupAndDisabledRegistrationsAreNotUndone()
        {
            var owner = new Owner();
            using (UndoManager.DisableRegistrations(owner))
                owner.Name = "loaded";
            Assert.False(owner.UndoManager.CanUndo);

            using (UndoManager.BeginGroup(owner))
            {
                owner.Name = "preview";
                owner.UndoManager.Rollback();
                Assert.Equal("loaded", owner.Name);
            }
            Assert.False(owner.UndoManager.CanUndo);
        }

        [Fact]
        public void ListChangesAreAnnouncedAndUndone()
        {
            var owner = new Owner();
            var list = new NMList<string>(owner) { AllowDuplicates = false };
            var added = 0;
            list.ItemAdded += (s, e) => added++;
            list.ItemAdding += (s, e) => { if (e.Value == null) throw new ArgumentNullException(); };

            list.AddRange(new[] { "a", "b", "a" });
            Assert.Equal(new[] { "a", "b" }, list);
            Assert.Equal(2, added);
            Assert.Throws<ArgumentNullException>(() => list.Add(null));

            list.MoveElement(0, 1);
            Assert.Equal(new[] { "b", "a" }, list);
            owner.UndoManager.Undo();
            Assert.Equal(new[] { "a", "b" }, list);
            owner.UndoManager.Undo();
            Assert.Empty(list);
        }

        [Fact]
        public void ConvertedListInsertsANullItemAsItAddsOne()
        {
            var source = new System.Collections.Generic.List<string> { "a" };
            System.Collections.Generic.IList<object> list = new ListConverter<string, object>(source);
            list.Insert(0, null);
            Assert.Equal(new[] { null, "a" }, source);
        }

        [Fact]
        public void MalformedLicenceKeysAreRejected()
        {
            Assert.False(LicenceKey.IsLicenseKey(""));
            Assert.False(LicenceKey.IsLicenseKey("AAAAA-AAAAA-AAAAA-AAAAA-AAAA1"));
            Assert.False(LicenceKey.IsLicenseKey("AAAAA-AAAAA-AAAAA-AAAAA-AAAAB"));
            Assert.False(LicenceKey.IsLicenseKey("AAAAA-AAAAA"));
        }

        [Fact]
        public void SortedSetKeepsOrderOnInsertAndRemove()
        {
            var set = new OrderedSet<int>(5, 1, 9, 3, 7, 2, 8);
            set.Remove(3);
            set.Add(4);
            set.Remove(9);
            Assert.Equal(new[] { 1, 2, 4, 5, 7, 8 }, set.ToArray());
            Assert.Equal(3, set.IndexOf(5));
            Assert.Equal(7, set[4]);
            Assert.Equal(3, set.FloorIndex(6));
            Assert.Equal(1, set.FloorIndex(3));
            Assert.Equal(4, set.CeilingIndex(5));

            // Values of the same ten compare equal; rebalancing moves them around.
            var tens = new OrderedSet<int>((a, b) => (a / 10).CompareTo(b / 10), 10, 11, 12, 13, 14, 15);
            tens.Add(10);
            Assert.True(tens.Remove(10));
            Assert.Equal(new[] { 11, 12, 13, 14, 15 }, tens.ToArray());
        }

        [Fact]
        public void CacheRefusesACapacityBelowEight()
        {
            var cache = new CacheSet<int>(8);
            Assert.Throws<ArgumentOutOfRangeException>(() => cache.MaxSize = 4);
            Assert.Equal(8, cache.MaxSize);
        }

        [Fact]
        public void MailLinkKeepsItsBodyAndEscapesItsText()
        {
            Assert.Equal("mailto:ann@example.com?body=Hello%2C%20world", Shell.CreateMailtoText("ann@example.com", "", "Hello, world"));
        }

        [Fact]
        public void HsvValueOutOfItsRangeIsRejectedWithTheValueNamed()
        {
            var error = Assert.Throws<ArgumentOutOfRangeException>(() => ColorspaceConvertor.HsvaToColor(400, 50, 50));
            Assert.Equal("hue", error.ParamName);
            Assert.Contains("The hue value must be in the range 0 - 360", error.Message);
        }

        [Fact]
        public void HsvColorIsConvertedInItsOwnScale()
        {
            var red = new HsvaColor(0, 255, 255, 255, HsvScalingMode.H255_S255_V255).ToColor();
            Assert.Equal(System.Drawing.Color.Red.ToArgb(), red.ToArgb());
        }

        [Fact]
        public void CrawlerAndItsCloneStopAtTheEndOfThePath()
        {
            // Two subpaths of the same point count: the crawler walks off the first onto the second.
            using (var path = new System.Drawing.Drawing2D.GraphicsPath())
            {
                path.AddRectangle(new System.Drawing.RectangleF(0, 0, 10, 10));
                path.AddRectangle(new System.Drawing.RectangleF(20, 0, 10, 10));
                using (var crawler = new PathCrawler(path))
                {
                    Assert.True(crawler.MoveNext(0));
                    Assert.True(crawler.MoveNext(100));
                    Assert.Equal(new System.Drawing.PointF(20, 0), crawler.CurrentPoint);
                    using (var clone = crawler.Clone())
                        Assert.False(clone.MoveNext(100));
                    Assert.False(crawler.MoveNext(100));
                }
            }
        }
    }
}
