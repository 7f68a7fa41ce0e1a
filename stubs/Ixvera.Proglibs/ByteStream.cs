// Stand-in for the maker's Ixvera.Proglibs.Ipc2 (not the real runtime): a message buffer.
using System.IO;

namespace Ixvera.Proglibs.Ipc2
{
	public class ByteStream
	{
		internal MemoryStream Stream { get; }
		public BinaryWriter Writer { get; }
		public BinaryReader Reader { get; }

		internal ByteStream(MemoryStream stream)
		{
			Stream = stream;
			Writer = new BinaryWriter(stream);
			Reader = new BinaryReader(stream);
		}
	}
}
