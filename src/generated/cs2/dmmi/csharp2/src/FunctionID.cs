namespace Ixvera.IFace.Dmmi
{
	/// <summary>
	/// Identifiers of the remote functions of this module.
	/// </summary>
	public enum FunctionID : int
	{
		/// <summary>
		/// Sent as a 4-byte int after the module id; proxy and stub must agree on every value.
		/// </summary>
		COUNTERSERVER__REMOVE_REF = 0,
	}
}
