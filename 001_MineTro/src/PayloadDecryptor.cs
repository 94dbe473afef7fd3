using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

[Obfuscation(Feature = "dead code", Exclude = true, StripAfterObfuscation = false)]
internal class PayloadDecryptor
{
	private static byte[] publicKeyBlobMagic;

	private static byte[] privateKeyBlobMagic;

	static PayloadDecryptor()
	{
		publicKeyBlobMagic = new byte[] { 82, 83, 65, 49 };
		privateKeyBlobMagic = new byte[] { 82, 83, 65, 50 };
	}

	public static MemoryStream ReadSignedPayload(Stream stream)
	{
		BinaryReader reader = new BinaryReader(stream);
		DESCryptoServiceProvider des = new DESCryptoServiceProvider();
		int headerLength = reader.ReadUInt16();
		byte[] header = new byte[headerLength];
		reader.Read(header, 0, headerLength);
		byte[] mask = new byte[4];
		reader.Read(mask, 0, 4);
		for (int i = 0; i < headerLength; i++)
		{
			header[i] = (byte)(header[i] ^ mask[i % 4]);
		}

		BinaryReader headerReader = new BinaryReader(new MemoryStream(header, false));
		headerReader.ReadString();
		bool encrypted = headerReader.ReadBoolean();
		bool compressed = headerReader.ReadBoolean();
		int signatureLength = headerReader.ReadInt32();
		byte[] signature = new byte[signatureLength];
		headerReader.Read(signature, 0, signatureLength);
		bool keyIncluded = headerReader.ReadBoolean();
		int keyLength = headerReader.ReadByte();
		byte[] key = new byte[keyLength];
		RSACryptoServiceProvider rsa = null;

		if (!keyIncluded)
		{
			byte[] publicKey = Assembly.GetExecutingAssembly().GetName().GetPublicKey();
			if (publicKey == null || publicKey.Length != 160)
			{
				throw new InvalidOperationException();
			}
			Buffer.BlockCopy(publicKey, 12, key, 0, keyLength);
			key[5] |= 128;
			rsa = new RSACryptoServiceProvider();
			rsa.ImportParameters(ParseRsaKeyBlob(publicKey));
		}

		if (encrypted)
		{
			if (keyIncluded)
			{
				headerReader.Read(key, 0, keyLength);
			}
			int ivLength = headerReader.ReadByte();
			byte[] iv = new byte[ivLength];
			headerReader.Read(iv, 0, ivLength);
			des.IV = iv;
			des.Key = key;
		}

		MemoryStream output = new MemoryStream();
		if (encrypted)
		{
			using (CryptoStream cryptoStream = new CryptoStream(reader.BaseStream, des.CreateDecryptor(), CryptoStreamMode.Read))
			{
				if (compressed)
				{
					Deflate.Decompress(cryptoStream, output);
				}
				else
				{
					CopyStream(cryptoStream, output);
				}
			}
		}
		else if (compressed)
		{
			Deflate.Decompress(reader.BaseStream, output);
		}
		else
		{
			CopyStream(reader.BaseStream, output);
		}

		if (rsa != null)
		{
			output.Position = 0L;
			if (!VerifySignature(rsa, output, signature))
			{
				throw new InvalidOperationException();
			}
		}
		output.Position = 0L;
		return output;
	}

	private static byte[] SubArray(byte[] array, int arrayIndex, int i)
	{
		if (array != null)
		{
			int num = arrayIndex + i;
			int num2 = array.Length;
			if (num2 < num)
			{
				return null;
			}
			byte[] array2 = new byte[i];
			Array.Copy(array, arrayIndex, array2, 0, i);
			return array2;
		}
		return null;
	}

	private static void CopyStream(Stream source, Stream destination)
	{
		byte[] array = new byte[4096];
		int count;
		while ((count = source.Read(array, 0, array.Length)) > 0)
		{
			destination.Write(array, 0, count);
		}
	}

	private static RSAParameters ParseRsaKeyBlob(byte[] keyBlob)
	{
		bool isPublic = keyBlob.Length == 160;
		if (isPublic)
		{
			if (!HasMagic(keyBlob, publicKeyBlobMagic, 20))
			{
				return default(RSAParameters);
			}
		}
		else if (!HasMagic(keyBlob, privateKeyBlobMagic, 8))
		{
			return default(RSAParameters);
		}

		RSAParameters result = default(RSAParameters);
		int offset = isPublic ? 20 : 8;
		offset += 8;
		int size = 4;
		result.Exponent = SubArray(keyBlob, offset, size);
		Array.Reverse(result.Exponent);
		offset += size;
		size = 128;
		result.Modulus = SubArray(keyBlob, offset, size);
		Array.Reverse(result.Modulus);
		if (isPublic)
		{
			return result;
		}

		offset += size;
		size = 64;
		result.P = SubArray(keyBlob, offset, size);
		Array.Reverse(result.P);
		offset += size;
		size = 64;
		result.Q = SubArray(keyBlob, offset, size);
		Array.Reverse(result.Q);
		offset += size;
		size = 64;
		result.DP = SubArray(keyBlob, offset, size);
		Array.Reverse(result.DP);
		offset += size;
		size = 64;
		result.DQ = SubArray(keyBlob, offset, size);
		Array.Reverse(result.DQ);
		offset += size;
		size = 64;
		result.InverseQ = SubArray(keyBlob, offset, size);
		Array.Reverse(result.InverseQ);
		offset += size;
		size = 128;
		result.D = SubArray(keyBlob, offset, size);
		Array.Reverse(result.D);
		return result;
	}

	private static bool HasMagic(byte[] data, byte[] magic, int offset)
	{
		for (int i = 0; i < magic.Length; i++)
		{
			if (data[i + offset] != magic[i])
			{
				return false;
			}
		}
		return true;
	}

	private static bool VerifySignature(RSACryptoServiceProvider rsa, Stream data, byte[] signature)
	{
		SHA1CryptoServiceProvider sHA1CryptoServiceProvider = new SHA1CryptoServiceProvider();
		byte[] hash = sHA1CryptoServiceProvider.ComputeHash(data);
		return rsa.VerifyHash(hash, null, signature);
	}
}
