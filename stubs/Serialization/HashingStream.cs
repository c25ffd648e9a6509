// Stand-in for the maker's Serialization library: a write-only stream that keeps a 128-bit hash of what is written to it.
using System;
using System.IO;
using System.Security.Cryptography;
using Common;

namespace Serialization
{
	public class HashingStream : Stream
	{
		readonly IncrementalHash hash = IncrementalHash.CreateHash(HashAlgorithmName.MD5);

		public Value128 GetHash()
		{
			var bytes = hash.GetCurrentHash();
			var value = new Value128();
			value.v1 = BitConverter.ToUInt32(bytes, 0);
			value.v2 = BitConverter.ToUInt32(bytes, 4);
			value.v3 = BitConverter.ToUInt32(bytes, 8);
			value.v4 = BitConverter.ToUInt32(bytes, 12);
			return value;
		}

		public override void Write(byte[] buffer, int offset, int count) { hash.AppendData(buffer, offset, count); }
		public override void Write(ReadOnlySpan<byte> buffer) { hash.AppendData(buffer); }
		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override void Flush() { }
		public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
	}
}
