using System;
using System.IO;
using System.Linq;
using MineTro.Data;
using MineTro.Utils.Configuration;
using Xunit;

namespace MineTro.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void AStoredKeyWhoseInnerChecksumFailsLeavesTheProgramUnlicensed()
        {
            // The key's check digit is right; its decrypted bytes don't carry their own checksum.
            const string forged = "TTU64-5FJAZ-TIHZV-BATBV-R7BML";
            Assert.True(LicenseInfo.IsValidKey(forged));
            ConfigurationProvider.Shared.SetValue("LicenseKey", forged);
            try
            {
                Assert.False(LicenseManager.IsLicensed);
            }
            finally
            {
                ConfigurationProvider.Shared.SetValue<string>("LicenseKey", null);
            }
        }

        // The start panel opens the sample through DocumentManager.OpenDocument(stream), that is
        // Document.LoadDocument. Under Mono the loader's string values (ids, texts) don't read,
        // since XmlHelper.ReadSimpleValue names the WPF-backed NMColor; the tree of nodes does.
        [Fact]
        public void TheStartPanelSampleHoldsOneMapWithARootTopicAndItsSubtopics()
        {
            Document sample = Document.LoadDocument(new MemoryStream(MineTro.MainApplication.Properties.Resources.MineTro5));

            Map map = sample.Maps.Single();
            Assert.Equal(3, map.RootTopic.SubTopics.Count);
            Assert.Equal(4, sample.Topics.Count());
        }

        // The update check offers a release only when UpdateManifest.IsNewerThan the running version.
        [Fact]
        public void AReleaseOfTheNextMajorVersionIsNewerThanARunningVersionWithATwoDigitMinor()
        {
            var release = new UpdateManifest("<update><version>6.0.0</version><installer>setup.exe</installer>"
                + "<nextVersion><major>6</major><minor>0</minor><build>0</build></nextVersion></update>");

            Assert.True(release.IsNewerThan(new Version(5, 11, 0)));
        }
    }
}
