using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.IO;

namespace MineTro.Utils.Security.Cryptography
{
	public static class Md5
	{
		/// <summary>
		/// Create check sum of a byte array
		/// </summary>
		/// <param name="data">byte array</param>
  		/// <returns>string</returns>
		public static string CreateHash (byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return null;
			}
			using (MemoryStream ms = new MemoryStream (data))
			{
				return CreateHash (ms);
			}
		}

		/// <summary>
		///  Create check sum of a Stream
		/// </summary>
		/// <param name="data">stream</param>
		/// <returns>string</returns>
		public static string CreateHash(Stream  data)
		{
			if (data != null && data.CanRead)
			{
				byte[] hashData;
				using (System.Security.Cryptography.MD5 sha = System.Security.Cryptography.MD5.Create())
				{
					hashData = sha.ComputeHash(data);
				}
				if (hashData != null && hashData.Length > 0)
				{
					StringBuilder returnValue = new StringBuilder();
					foreach (byte dataByte in hashData)
					{
						returnValue.Append(dataByte.ToString("x2"));
					}

					return returnValue.ToString();
				}
			}
			return null;
		}

	}
}
