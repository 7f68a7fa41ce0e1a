namespace Ixvera.IFace.Dmmiscannerbillingcounter
{
	/// <summary>
	/// Identifiers of the remote functions of this module.
	/// </summary>
	public enum FunctionID : int
	{
		/// <summary>
		/// These numbers are written into every message and decoded by the stub, so renumbering
		/// breaks existing peers. Entries that start with two underscores are lifecycle calls, not
		/// interface methods.
		/// </summary>
		SERVER__CONNECT = 0,
		SERVER__REMOVE_REF = 1,
		SERVER_GET = 2,
	}
}
