namespace Ixvera.IFace.Dmmiscannerbillingcounter
{
	/// <summary>
	/// The 'Server' interface.
	/// </summary>
	public interface IServer
	{
		/// <summary>
		/// Returns the counter server.
		/// </summary>
		Ixvera.IFace.Dmmi.ICounterServer Get();
	}
}
