/// <summary>
/// Holds the module name passed to the connector's register and connect calls.
/// </summary>
internal struct Defines
{
	public const string ModuleName = "DMMISCANNERBILLINGCOUNTER";
}
