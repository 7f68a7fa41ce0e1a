namespace Ixvera.IFace.Dmmi
{
	/// <summary>
	/// Gives access to the type brokers of this module and of the modules it references.
	/// </summary>
	public interface IInterfaceBrokers
	{
		/// <summary>
		/// The marshallers make every Dmmi proxy and stub through this broker, so an override
		/// changes what they make.
		/// </summary>
		InterfaceBroker Dmmi { get; }
	}
}
