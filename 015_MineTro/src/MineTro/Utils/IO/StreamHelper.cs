using System;
using System.IO;

namespace MineTro.Utils.IO
{
	/// <summary>
	/// Provides helper methods that work with streams.
	/// </summary>
	public static class StreamHelper
	{
		/// <summary>
		/// Copies the stream.
		/// </summary>
		/// <param name="input">The input.</param>
		/// <param name="output">The output.</param>
		public static void Copy(Stream input, Stream output)
		{
			Copy(input, output, 4096, null);
		}

		/// <summary>
		/// Copy the stream and stop if the cancel operation returns true.
		/// </summary>
		/// <param name="input">The input.</param>
		/// <param name="output">The output.</param>
		/// <param name="cancel">The cancel.</param>
		public static void Copy(Stream input, Stream output, CancelOperation cancel)
		{
            Copy(input, output, 4096, cancel);
		}

		/// <summary>
		/// Copies the specified input.
		/// </summary>
		/// <param name="input">The input.</param>
		/// <param name="output">The output.</param>
		/// <param name="bufferSize">Size of the buffer.</param>
		/// <param name="cancel">The cancel.</param>
		public static void Copy(Stream input, Stream output, int bufferSize, CancelOperation cancel)
		{
			if (input == null || !input.CanRead) throw new ArgumentException(Localization.StreamNotReadable);
			if (output == null || !output.CanWrite) throw new ArgumentException(Localization.StreamNotWriteable);
			if (bufferSize <= 0) throw new ArgumentException(Localization.InvalidBufferSize);

			byte[] buffer = new byte[bufferSize];
			int bytesRead = 0;

			do
			{
				bytesRead = input.Read(buffer, 0, buffer.Length);
				if (bytesRead <= 0) return;
				output.Write(buffer, 0, bytesRead);
				if (cancel == null) continue;
				if (cancel()) return;
			}
			while (true);
		}

		/// <summary>
		/// Copies the stream and computes the SHA1 hash.
		/// </summary>
		/// <param name="input">The input.</param>
		/// <param name="output">The output.</param>
		public static string CopyAndComputeSha1Hash(Stream input, Stream output)
		{
            using (ReadProgressStream stream = new ReadProgressStream(input))
            {
                stream.Progress += (s, p) =>
                {
                    if (p.DataRead > 0)
                        output.Write(p.Buffer, 0, p.DataRead);
                };

                return Security.Cryptography.SHA1.CreateHash(stream);
            }
		}
	}
}
