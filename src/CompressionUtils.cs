using System.IO;
using System.Text;
using Ionic.Zlib;

/// <summary>
/// Gzip through Ionic.Zlib. Text is UTF-8. Data that is not gzip throws ZlibException.
/// </summary>
public static class CompressionUtils
{
	/// <summary>
	/// Writes the text's bytes into buffer, growing it when too small, and returns their count.
	/// </summary>
	public static int GetBytesBuffered(string text, ref byte[] buffer)
	{
		int byteCount = Encoding.UTF8.GetByteCount(text);
		if (buffer == null || buffer.Length < byteCount)
		{
			buffer = new byte[byteCount];
		}
		return Encoding.UTF8.GetBytes(text, 0, text.Length, buffer, 0);
	}

	public static byte[] CompressBinaryGzip(byte[] data, int length)
	{
		using (MemoryStream output = new MemoryStream())
		{
			using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
			{
				gzip.Write(data, 0, length);
			}
			return output.ToArray();
		}
	}

	public static string DecompressTextGzip(byte[] data)
	{
		using (MemoryStream input = new MemoryStream(data))
		using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
		using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8))
		{
			return reader.ReadToEnd();
		}
	}
}
