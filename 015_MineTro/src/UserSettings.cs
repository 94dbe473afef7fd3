/*
 * A single shared settings object exposing one text value stored under the "user.name" key; every
 * assignment saves at once.
 */
using MineTro.Utils.Configuration;

internal class UserSettings : DefaultConfigurationBase
{
    private static UserSettings _instance = new UserSettings();
    private UserSettings() { }

    public static UserSettings Instance { get { return _instance; } }
    public string SavedText
    {
        get { return GetValue<string>("user.name", ""); }
        set { SetValue<string>("user.name", "", value); Save(); }
    }
}
