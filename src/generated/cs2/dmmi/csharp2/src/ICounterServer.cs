namespace Ixvera.IFace.Dmmi
{
	/// <summary>
	/// The 'CounterServer' interface.
	/// </summary>
	public interface ICounterServer
	{
	}
}
