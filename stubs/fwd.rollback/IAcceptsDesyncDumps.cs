// Stand-in for the maker's fwd.rollback library: where the driver hands state snapshots when peers differ, and a snapshot's file form.
using System.IO;
using System.Text;
using Common;

namespace fwd.rollback
{
	public interface IAcceptsDesyncDumps
	{
		void ExportSimpleDesyncFrame(byte[] localSnapshot);
		void ExportComparativeDesyncDump(byte[] lastGoodSnapshot, byte[] localSnapshot, byte[] remoteSnapshot);
	}

	public static class LoopFile
	{
		public static void WriteLoopWithComment(this BinaryWriter writer, byte[] snapshot, Value128 definitionHash, string comment)
		{
			writer.Write(Encoding.ASCII.GetBytes("loop "));
			writer.Write(Encoding.UTF8.GetBytes(comment ?? ""));
			writer.Write((byte)0);
			writer.Write(definitionHash.v1);
			writer.Write(definitionHash.v2);
			writer.Write(definitionHash.v3);
			writer.Write(definitionHash.v4);
			writer.Write(snapshot.Length);
			writer.Write(snapshot);
		}
	}
}
