/*
 * Enumerates the kinds of connection; Version is zero and so is the default value.
 */
namespace Fenleno.Network {
	public enum ConnectionType
	{
		Version = 0,
		Account,
		Front,
		Game,
	}
}
