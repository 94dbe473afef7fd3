/*
 * Application settings reached through one shared instance, holding a plain value, a flag and a
 * secret kept encrypted for the current Windows user. The secret is turned into UTF-8 bytes,
 * protected with the Data Protection API together with fixed entropy, and stored as Base64.
 * Reading it reverses those steps.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using MineTro.Utils.Configuration;

class AppSettings : DefaultConfigurationBase
{
    /// <summary>
    /// The constructor is private, so instances come only through Default.
    /// </summary>
    AppSettings() { }
    public static AppSettings Default
    {
        get
        {
            return MineTro.Utils.Singleton<AppSettings>.Instance;
        }
    }
    public string PlainSetting
    {
        get
        {
            return base.GetValue<string>(StringTable.LookupString(15297));
        }
        set
        {
            base.SetValue(StringTable.LookupString(15297), value);
        }
    }
    public string ProtectedSetting
    {
        get
        {
            // A missing or empty stored value reads as null, and no decryption is attempted.
            if (String.IsNullOrEmpty(base.GetValue<string>(StringTable.LookupString(15304))))
                return null;
            byte[] decrypted = UnprotectBytes(Convert.FromBase64String(base.GetValue<string>(StringTable.LookupString(15304))), Encoding.UTF8.GetBytes(StringTable.LookupString(15270)));
            // UnprotectBytes returns null when decryption fails, for example when the data was
            // protected under another Windows user or with different entropy. That case also reads
            // as null.
            if (decrypted == null)
                return null;
            return Encoding.UTF8.GetString(decrypted);
        }
        set
        {
            if (String.IsNullOrEmpty(value))
                base.SetValue<string>(StringTable.LookupString(15304), null);
            else
                base.SetValue<string>(StringTable.LookupString(15304), Convert.ToBase64String(ProtectBytes(Encoding.UTF8.GetBytes(value), Encoding.UTF8.GetBytes(StringTable.LookupString(15270)))));
        }
    }
    static byte[] UnprotectBytes(byte[] data, byte[] entropy)
    {
        byte[] unencrypted = null;
        try
        {
            unencrypted = ProtectedData.Unprotect(data, entropy, DataProtectionScope.CurrentUser);
        }
        catch (CryptographicException) { }
        return unencrypted;
    }
    static byte[] ProtectBytes(byte[] data, byte[] entropy)
    {
        return ProtectedData.Protect(data, entropy, DataProtectionScope.CurrentUser);
    }
    public bool RememberMe
    {
        get
        {
            return base.GetValue<bool>(StringTable.LookupString(15319));
        }
        set
        {
            base.SetValue(StringTable.LookupString(15319), value);
            // Turning the flag off also erases the stored secret. Turning it back on restores
            // nothing.
            if (!value)
                ProtectedSetting = null;
        }
    }
}
