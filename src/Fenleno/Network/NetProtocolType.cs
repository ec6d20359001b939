/*
 * Kinds of network protocol message; Direct is zero and so is the default value.
 */
namespace Fenleno.Network {
	public enum NetProtocolType
	{
		Direct = 0,
		Login	,
		Data	,
		Heartbeat,
		Temporary,
	}
}
