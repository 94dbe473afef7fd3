using System;

namespace MineTro.Utils.Configuration
{
    public class DefaultConfigurationBase : ConfigurationBase
    {
        public DefaultConfigurationBase()
            : base(ConfigurationProvider.Shared)
        {
            // check the current version number and upgrade if needed
            int currentVersion = GetValue<int>("Configuration Version");
            int newVersion = Upgrade(currentVersion);
            if (newVersion != currentVersion)
            {
                SetValue("Configuration Version", newVersion);
                Save();
            }
        }

        /// <summary>
        /// Upgrades the current settings to the newest version
        /// </summary>
        protected virtual int Upgrade(int currentVersion)
        {
            return currentVersion;
        }
    }
}
