using System;
using System.IO;

using ICSharpCode.SharpZipLib.Core;

namespace ICSharpCode.SharpZipLib.BZip2
{
	/// <summary>
	/// An example class to demonstrate compression and decompression of BZip2 streams.
	/// </summary>
	public static class BZip2
	{
		/// <summary>
		/// Decompress the <paramref name="inStream">input</paramref> writing
		/// uncompressed data to the <paramref name="outStream">output stream</paramref>
		/// </summary>
		/// <param name="inStream">The readable stream containing data to decompress.</param>
		/// <param name="outStream">The output stream to receive the decompressed data.</param>
		/// <param name="isStreamOwner">Both streams are closed on completion if true.</param>
		public static void Decompress(Stream inStream, Stream outStream, bool isStreamOwner)
		{
			if (inStream == null || outStream == null)
			{
				throw new Exception("Null Stream");
			}

			try 
			{
				using (var bzipInput = new BZip2InputStream(inStream) { IsStreamOwner = isStreamOwner })
				{
					StreamUtils.Copy(bzipInput, outStream, new byte[4096]);
				}
			}
			finally
			{
				// Closes only the output here, because disposing the input stream already closed
				// the inner stream when it owns it.
				if (isStreamOwner) 
				{
					// inStream is closed by the BZip2InputStream if stream owner
					outStream.Close();
				}
			}
		}

		/// <summary>
		/// Compress the <paramref name="inStream">input stream</paramref> sending
		/// result data to <paramref name="outStream">output stream</paramref>
		/// </summary>
		/// <param name="inStream">The readable stream to compress.</param>
		/// <param name="outStream">The output stream to receive the compressed data.</param>
		/// <param name="isStreamOwner">Both streams are closed on completion if true.</param>
		/// <param name="level">Block size acts as compression level (1 to 9) with 1 giving
		/// the lowest compression and 9 the highest.</param>
		public static void Compress(Stream inStream, Stream outStream, bool isStreamOwner, int level)
		{
			if (inStream == null || outStream == null)
			{
				throw new Exception("Null Stream");
			}

			try
			{
				using (var bzipOutput = new BZip2OutputStream(outStream, level) { IsStreamOwner = isStreamOwner })
				{
					StreamUtils.Copy(inStream, bzipOutput, new byte[4096]);
				}
			}
			finally
			{
				// Only the input needs closing here, because the compressor's dispose already
				// closed the output when it owns it.
				if (isStreamOwner) 
				{
					// outStream is closed by the BZip2OutputStream if stream owner
					inStream.Close(); 
				}
			}
		}

	}
}
