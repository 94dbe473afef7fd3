using MineTro.Common;
using MineTro.MainApplication;
using MineTro.Utils.Configuration;
using Xunit;

namespace MineTro.Tests
{
    // The program's start (App.OnStartup) is a WPF application; under Mono the test runs its licence
    // steps in the start's order: the licence state handed to the edition context, then refreshed.
    public class StartTests
    {
        [Fact]
        public void WithNoStoredLicenceTheStartRunsTheTrialEdition()
        {
            string stored = ConfigurationProvider.Shared.GetValue<string>("LicenseKey", null);
            ConfigurationProvider.Shared.SetValue<string>("LicenseKey", null);
            try
            {
                LicenseManager.RegisterStatusProvider();
                LicenseManager.RefreshState();

                Assert.True(TrialHelper.IsTrialActivated);
                Assert.True(Context.Instance.IsExpressEdition);
                Assert.False(Context.Instance.IsViewer);
                Assert.False(Context.Instance.IsLicensed);
                Assert.False(Context.Instance.ProFeaturesEnabled);
                Assert.False(Context.Instance.PlatinumFeaturesEnabled);
            }
            finally
            {
                ConfigurationProvider.Shared.SetValue("LicenseKey", stored);
            }
        }
    }
}
