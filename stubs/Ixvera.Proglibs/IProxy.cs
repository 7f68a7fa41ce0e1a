// Stand-in for the maker's Ixvera.Proglibs.Ipc2 (not the real runtime): a client-side object standing for a remote stub.
namespace Ixvera.Proglibs.Ipc2
{
	public interface IProxy
	{
		int StubId { get; }
		void IncreaseReferenceCount();
		void ReleaseReferences();
	}
}
