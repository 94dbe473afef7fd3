using MineTro.Utils.Configuration;

namespace MineTro.MainApplication
{
    /// <summary>
    /// Whether the program animates its views, kept in the shared configuration.
    /// </summary>
    public class AnimationSetting : DefaultConfigurationBase
    {
        private static readonly AnimationSetting shared = new AnimationSetting();

        public static AnimationSetting Shared
        {
            get { return shared; }
        }

        public bool EnableAnimation
        {
            get { return GetValue<bool>("EnableAnimation", true); }
            set { SetValue("EnableAnimation", true, value); }
        }
    }
}
