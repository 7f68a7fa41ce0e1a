// Stand-in for the maker's Ixvera.Proglibs.Ipc2 (not the real runtime): a serving-side wrapper of an object that proxies call.
namespace Ixvera.Proglibs.Ipc2
{
	public interface IStub
	{
		int Id { get; }
		object Key { get; }
		ByteStream Receive(ByteStream data, ConnectionHandler ch);
		void IncreaseReferenceCount();
		int DecreaseReferenceCount(int amount);
	}
}
