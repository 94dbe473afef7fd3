/*
 * Keeps four registration strings and, for the per-user copy, a save timestamp in the registry
 * under Software\<CompanyName>\<ProductName>\DeviceIdentity. The current-user and local-machine
 * classes share the fields and key-path logic and differ only in the hive and the timestamp. Load
 * opens the key read-only, returns null when the key is absent and never creates it. Flush opens
 * the key for writing, creating it if needed, and replaces every value, storing missing strings as
 * empty.
 */
using System;
using Microsoft.Win32;

// ReSharper disable InconsistentNaming

abstract class RegistrySettingsBase
{
    /// <summary>
    /// A field is null when its registry value is missing or is not a string, because Load reads
    /// values with "as String".
    /// </summary>
    private string _FirstValue;
    private string _SecondValue;
    private string _ThirdValue;
    private string _FourthValue;

    public abstract void Flush();

    public string FirstValue
    {
        get { return _FirstValue; }
        set { _FirstValue = value; }
    }

    public string SecondValue
    {
        get { return _SecondValue; }
        set { _SecondValue = value; }
    }

    public string ThirdValue
    {
        get { return _ThirdValue; }
        set { _ThirdValue = value; }
    }

    public string FourthValue
    {
        get { return _FourthValue; }
        set { _FourthValue = value; }
    }

    /// <summary>
    /// CompanyName and ProductName come from the running application, so a sub of "DeviceIdentity"
    /// opens Software\&lt;CompanyName&gt;\&lt;ProductName&gt;\DeviceIdentity under the given root.
    /// </summary>
    public static RegistryKey OpenOrCreateKey(RegistryKey root,string sub,bool writeable)
    {
        string subkeys = string.Format(@"Software\{0}\{1}\{2}",
                                       System.Windows.Forms.Application.CompanyName,
                                       System.Windows.Forms.Application.ProductName,
                                       sub);
        var devKey = root.OpenSubKey(subkeys,writeable);
        // The key is created only on a writable open, so a read-only open of a missing key returns
        // null to the caller.
        if(devKey == null  &&  writeable)
            devKey = root.CreateSubKey(subkeys);
        return devKey;
    }
}    

class UserRegistrySettings : RegistrySettingsBase
{
    DateTime _LastModified;

    public DateTime LastModified
    {
        get 
        { 
            return _LastModified; 
        }
        private set 
        {
            _LastModified = value;
        }
    }      

    public UserRegistrySettings()
    {
        // The constructor stamps the current time; Load replaces it only when a LastSaveTime value
        // exists, and Flush saves this value without refreshing it.
        LastModified = DateTime.Now;
    }
    
    public static UserRegistrySettings Load()
    {
        using (RegistryKey devKey = RegistrySettingsBase.OpenOrCreateKey(Registry.CurrentUser, "DeviceIdentity", false))
        {
            if (devKey == null)
                return null;
            
            UserRegistrySettings settings = new UserRegistrySettings();

            // A null name reads the key's default (unnamed) value.
            settings.FirstValue = devKey.GetValue(null) as String;
            settings.SecondValue=devKey.GetValue("Company") as String;            
            settings.ThirdValue = devKey.GetValue("Email") as String;
            settings.FourthValue = devKey.GetValue("SerialKey") as String;
            // LastSaveTime holds DateTime ticks, which are turned back into a DateTime after
            // conversion to long.
            object o = devKey.GetValue("LastSaveTime");
            if (o != null)
                settings.LastModified = new DateTime(MineTro.Utils.NumericConverter.ConvertTo<long>(o));
            

            return settings;
        }
    }
    public override void Flush()
    {
        
        if(FirstValue == null || FirstValue == "")
            FirstValue = "";

        // Because the key is opened writable, it is created if absent, so Flush works before any
        // Load.
        using (RegistryKey devKey = OpenOrCreateKey(Registry.CurrentUser, "DeviceIdentity", true))
        {
            devKey.SetValue(null, FirstValue ?? "");

            devKey.SetValue("Company", SecondValue ?? "");
            devKey.SetValue("Email", ThirdValue ?? "");
            devKey.SetValue("SerialKey", FourthValue ?? "");
            // Stored as a QWord of ticks, so Load rebuilds exactly the saved DateTime.
            devKey.SetValue("LastSaveTime", LastModified.Ticks, RegistryValueKind.QWord);
        }
    }
  
}

class MachineRegistrySettings : RegistrySettingsBase
{
    /// <summary>
    /// The machine copy has no timestamp, so only the four strings are read here.
    /// </summary>
    public static MachineRegistrySettings Load (  )
    {
        using (RegistryKey devKey = RegistrySettingsBase.OpenOrCreateKey(Registry.LocalMachine, "DeviceIdentity", false))
        {
            if (devKey == null)
                return null;

            return new MachineRegistrySettings()
            {
                FirstValue = devKey.GetValue(null) as String,
                SecondValue = devKey.GetValue("Company") as String,
                ThirdValue = devKey.GetValue("Email") as String,
                FourthValue = devKey.GetValue("SerialKey") as String,
            };
        }
    }

    public override void Flush()
    {
        // Writing under LocalMachine can throw when the process lacks write access to that hive.
        using (RegistryKey devKey = RegistrySettingsBase.OpenOrCreateKey(Registry.LocalMachine, "DeviceIdentity", true))
        {
            devKey.SetValue(null, FirstValue ?? "");
            devKey.SetValue("Company", SecondValue ?? "");
            devKey.SetValue("Email",ThirdValue ?? "");
            devKey.SetValue("SerialKey", FourthValue ?? "");
        }
    }
}
