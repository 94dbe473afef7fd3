/*
 * Parses a license code into typed, read-only fields by decrypting a LicenceKey with a fixed
 * TeaKey and reading values at fixed positions.
 */
using System;
using MineTro.Utils.LicenseKey;

internal sealed class LicenseInfo
{
    internal LicenseInfo(string code)
    {
        LicenceKey key = new LicenceKey(code);

        // Decryption runs before the indexed reads, so every field below comes from the decrypted
        // key.
        key.Decrypt( new TeaKey( "MineTro.com" ) );
        Expiry = key[0].Date;
        Edition = ((char)key[2].Byte).ToString();
        Seats = key[3].Byte;
        // Two single-character positions are joined; for example, characters 'A' and 'B' give
        // "AB".
        Region = string.Format("{0}{1}", (char) key[4].Byte, (char) key[5].Byte);
        Flags = key[6].Byte;
        Tier = key[7].Byte;
        ProductId = key[8].Short;
        Serial = key[10].Int;
        // A mismatch with key.Checksum(14) only sets this to false and does not throw.
        HasValidChecksum = key[14].Byte == key.Checksum(14);

        Key = code;
    }

	public static bool IsValidKey(string key)
	{
		try
		{
			// An ArgumentException becomes false, but any other exception from IsLicenseKey
			// propagates.
			return LicenceKey.IsLicenseKey(key);
		}
		catch (ArgumentException)
		{
			return false;
		}
	}

    public string Key { get; private set; }

    public DateTime? Expiry { get; private set; }
    public string Edition { get; private set; }
    public int Seats { get; private set; }
    public string Region { get; private set; }
    public int Flags {get; private set;}

	public bool HasFlag(int option)
	{
        // Tests bit number option of Flags; for example, Flags = 96 (binary 1100000) gives true
        // for 5 and 6 and false for 7.
        return (Flags & (1 << option)) == 0 ? false : true;
	}

    public bool IsBit5Enabled
    {
        get
        {
            return HasFlag(5);
        }
    }

    public bool IsBit6Enabled
    {
        get
        {
            return HasFlag(6);
        }
    }

    public bool IsBit7Enabled
    {
        get
        {
            return HasFlag(7);
        }
    }

    public int Tier { get; private set; }
    public int ProductId { get; private set; }
    public bool IsDemoProduct
    {
        get
        {
            return ProductId == 101;
        }
    }

    public int Serial { get; private set; }
    public bool HasValidChecksum { get; private set; }
}
