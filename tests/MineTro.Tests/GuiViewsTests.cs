using System;
using System.IO;
using System.Linq;
using MineTro.Data;
using MineTro.GUI;
using Xunit;

namespace MineTro.Tests
{
    public class GuiViewsTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "GuiViewsTests_" + Guid.NewGuid().ToString("N"));

        public GuiViewsTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void TemplateIsReadByTheFirstImporterOfTheImportListThatTakesIt()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            doc.Maps[0].Root.EnclosedTextArea.Text.String = "Weekly review";
            doc.Maps[0].Root.CreateChild(doc.GraphicClassIdentifier, "Done", System.Drawing.PointF.Empty);
            string path = Path.Combine(_folder, "Review.nmtemplate");
            doc.Save(path, true);

            // As the template loader does: each importer of the list in turn, the first that takes the file reads it.
            NMMapsDoc template = null;
            foreach (Type type in MineTro.GUI.PluginManager.Instance.ImportPlugins)
            {
                var importer = (IImport)Activator.CreateInstance(type);
                if (importer.CanImportDocument(path))
                {
                    template = importer.ImportDocument(path);
                    break;
                }
            }

            NMMapBranch root = template.Maps.Single().Root;
            Assert.Equal("Weekly review", root.EnclosedTextArea.Text.String);
            Assert.Equal("Done", root.Children.Single().EnclosedTextArea.Text.String);
        }

        [Fact]
        public void ResourceEditedThroughItsWrapperKeepsItsDaysAndCostType()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            var resource = new NMResource("Anna");
            doc.Resources.Add(resource);
            var wrapper = new NMResourceWrapper(resource);
            wrapper.Role = "Designer";
            wrapper.AvailableAnyDays = false;
            wrapper.AvailableOnMonday = true;
            wrapper.AvailableOnFriday = true;
            wrapper.CostType = ResourceCostTypes.CostPerUse;

            Assert.Equal("Designer", resource.Role);
            Assert.True(resource.AvailableOnMonday && resource.AvailableOnFriday && !resource.AvailableOnTuesday);
            Assert.False(resource.HourlyRate);

            var reread = new NMResourceWrapper(resource);
            Assert.False(reread.AvailableAnyDays);
            Assert.True(reread.AvailableOnMonday && reread.AvailableOnFriday && !reread.AvailableOnSunday);
            Assert.Equal(ResourceCostTypes.CostPerUse, reread.CostType);

            string path = Path.Combine(_folder, "team.nm");
            doc.Save(path, true);
            var loaded = new NMResourceWrapper(new NMDocumentImport().ImportDocument(path).Resources.Single());
            Assert.False(loaded.AvailableAnyDays);
            Assert.True(loaded.AvailableOnMonday && loaded.AvailableOnFriday && !loaded.AvailableOnSunday);

            wrapper.AvailableAnyDays = true;
            Assert.Equal(0, resource.AvailableDays);
        }
    }
}
