using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using MineTro.Common;
using MineTro.Utils.Configuration;
using Xunit;

namespace MineTro.Tests
{
    public class ProgramTests
    {
        static byte[] Inflate(byte[] deflated)
        {
            var output = new MemoryStream();
            Deflate.Decompress(new MemoryStream(deflated), output);
            return output.ToArray();
        }

        [Fact]
        public void InflatesWhatDeflateStreamWrote()
        {
            // Repeated text gives Huffman blocks with back-references; random bytes give blocks
            // that are stored or coded with their own tables.
            var random = new Random(7);
            var noise = new byte[70000];
            random.NextBytes(noise);
            var original = new MemoryStream();
            var text = Encoding.UTF8.GetBytes(new StringBuilder().Insert(0, "central topic, subtopic, note; ", 3000).ToString());
            original.Write(text, 0, text.Length);
            original.Write(noise, 0, noise.Length);

            var deflated = new MemoryStream();
            using (var deflater = new DeflateStream(deflated, CompressionMode.Compress, true))
                deflater.Write(original.ToArray(), 0, (int)original.Length);

            Assert.Equal(original.ToArray(), Inflate(deflated.ToArray()));
        }

        [Fact]
        public void MalformedDeflateStreamsAreRejected()
        {
            // A final block of the reserved type 3.
            Assert.Throws<InvalidDataException>(() => Inflate(new byte[] { 0x07 }));
            // A fixed block whose first symbol is a length reaching back before any output.
            Assert.Throws<InvalidDataException>(() => Inflate(new byte[] { 0x03, 0x02, 0x00, 0x00 }));
        }

        [Fact]
        public void WithoutAValidLicenceTheProgramRunsWithoutProFeatures()
        {
            LicenseManager.RegisterStatusProvider();
            ConfigurationProvider.Shared.SetValue("LicenseKey", "AAAAA-AAAAA-AAAAA-AAAAA-AAAAB");
            try
            {
                LicenseManager.RefreshState();
                Assert.False(LicenseManager.IsLicensed);
                Assert.True(LicenseManager.IsTrial);
                Assert.False(Context.Instance.IsLicensed);
                Assert.False(Context.Instance.ProFeaturesEnabled);
                Assert.False(Context.Instance.PlatinumFeaturesEnabled);
            }
            finally
            {
                ConfigurationProvider.Shared.SetValue<string>("LicenseKey", null);
            }
        }
    }
}
