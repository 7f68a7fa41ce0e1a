/*
 * Default broker set that ServerConnector creates when no brokers are passed, building each broker
 * once in the constructor.
 */
namespace Ixvera.IFace.Dmmiscannerbillingcounter
{
	public class InterfaceBrokers : IInterfaceBrokers
	{
		public Ixvera.IFace.Dmmi.InterfaceBroker Dmmi { get; }
		public Ixvera.IFace.Dmmiscannerbillingcounter.InterfaceBroker Dmmiscannerbillingcounter { get; }

		public InterfaceBrokers()
		{
			Dmmi = new Dmmi.InterfaceBroker();
			Dmmiscannerbillingcounter = new InterfaceBroker();
		}
	}
}
