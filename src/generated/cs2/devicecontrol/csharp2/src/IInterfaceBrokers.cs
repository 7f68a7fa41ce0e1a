namespace Ixvera.IFace.Devicecontrol
{
	/// <summary>
	/// Gives access to the type brokers of this module and of the modules it references.
	/// </summary>
	public interface IInterfaceBrokers
	{
	}
}
