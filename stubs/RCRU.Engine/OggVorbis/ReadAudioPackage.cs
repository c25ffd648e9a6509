// Stand-in for the RCRU engine's Ogg Vorbis reader: there is no music to decode.
namespace RCRU.Engine.OggVorbis
{
	public static class ReadAudioPackage
	{
		public static void DecodeVorbisData(byte[][] vorbisData)
		{
		}
	}
}
