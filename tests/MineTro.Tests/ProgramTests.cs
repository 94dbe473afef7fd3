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
    }
}
