/*
 * Lists the stages of a connection's lifecycle; Closed is zero, so a default value reads as
 * closed.
 */
namespace Fenleno.Network {
	public enum ConnectionState
	{
		Closed = 0,
		Connecting,
		Login,
		Connected,
		Reconnecting,
		Disconnecting,
	}
}
