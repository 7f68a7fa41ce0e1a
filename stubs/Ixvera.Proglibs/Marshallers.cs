// Stand-in for the maker's Ixvera.Proglibs.Ipc2 (not the real runtime): marshallers of the basic types.
using System.IO;
using System.Text;

namespace Ixvera.Proglibs.Ipc2
{
	public static class IntMarshaller
	{
		public static void Encode(BinaryWriter toSend, int value, ConnectionHandler ch)
		{
			toSend.Write(value);
		}

		public static int Decode(BinaryReader data, ConnectionHandler ch)
		{
			return data.ReadInt32();
		}
	}

	public static class ByteMarshaller
	{
		public static void Encode(BinaryWriter toSend, byte value, ConnectionHandler ch)
		{
			toSend.Write(value);
		}

		public static byte Decode(BinaryReader data, ConnectionHandler ch)
		{
			return data.ReadByte();
		}
	}

	// Strings travel as their length in bytes followed by their UTF-8 bytes.
	public static class StringMarshaller
	{
		public static int SizeOf(string value)
		{
			return 4 + Encoding.UTF8.GetByteCount(value);
		}

		public static void Encode(BinaryWriter toSend, string value, ConnectionHandler ch)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			toSend.Write(bytes.Length);
			toSend.Write(bytes);
		}

		public static string Decode(BinaryReader data, ConnectionHandler ch)
		{
			return Encoding.UTF8.GetString(data.ReadBytes(data.ReadInt32()));
		}
	}
}
