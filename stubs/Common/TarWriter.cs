// Stand-in for the maker's Common library: writes files into a tar archive.
using System;
using System.IO;
using System.Text;

namespace Common
{
	public class TarWriter : IDisposable
	{
		private readonly Stream stream;
		private readonly bool leaveOpen;

		public TarWriter(Stream stream, bool leaveOpen)
		{
			this.stream = stream;
			this.leaveOpen = leaveOpen;
		}

		public void AddFile(string name, byte[] data)
		{
			byte[] header = new byte[512];
			Put(header, 0, name, 100);
			Put(header, 100, "0000644", 8);
			Put(header, 108, "0000000", 8);
			Put(header, 116, "0000000", 8);
			Put(header, 124, Convert.ToString(data.Length, 8).PadLeft(11, '0'), 12);
			Put(header, 136, Convert.ToString(DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 8).PadLeft(11, '0'), 12);
			Put(header, 148, "        ", 8);
			header[156] = (byte)'0';
			Put(header, 257, "ustar", 6);
			Put(header, 263, "00", 2);
			int sum = 0;
			foreach (byte b in header)
			{
				sum += b;
			}
			Put(header, 148, Convert.ToString(sum, 8).PadLeft(6, '0'), 6);
			header[154] = 0;
			stream.Write(header, 0, header.Length);
			stream.Write(data, 0, data.Length);
			int padding = (512 - data.Length % 512) % 512;
			stream.Write(new byte[padding], 0, padding);
		}

		private static void Put(byte[] header, int offset, string text, int length)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			Array.Copy(bytes, 0, header, offset, Math.Min(bytes.Length, length));
		}

		public void Dispose()
		{
			stream.Write(new byte[1024], 0, 1024);
			stream.Flush();
			if (!leaveOpen)
			{
				stream.Dispose();
			}
		}
	}
}
