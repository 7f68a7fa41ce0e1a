namespace Ixvera.IFace.Dmmiscannerbillingcounter
{
	/// <summary>
	/// Gives access to the type brokers of this module and of the modules it references.
	/// </summary>
	public interface IInterfaceBrokers : Ixvera.IFace.Dmmi.IInterfaceBrokers, Ixvera.IFace.Devicecontrol.IInterfaceBrokers
	{
		/// <summary>
		/// This broker builds the Server proxies and stubs for this module.
		/// </summary>
		InterfaceBroker Dmmiscannerbillingcounter { get; }
	}
}
