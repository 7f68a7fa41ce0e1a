namespace Ixvera.IFace.Devicecontrol
{
	/// <summary>
	/// Gives access to the type brokers of this module and of the modules it references.
	/// It has no member: no DEVICECONTROL type broker is used by this binding, and the generated
	/// Dmmiscannerbillingcounter.InterfaceBrokers implements none.
	/// </summary>
	public interface IInterfaceBrokers
	{
	}
}
