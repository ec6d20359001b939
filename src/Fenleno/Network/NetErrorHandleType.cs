/*
 * Bit flags, each a distinct power of two, so several handling actions can be combined with
 * bitwise OR and tested separately; None is zero.
 */
namespace Fenleno.Network {
	public enum NetErrorHandleType
	{
		None = 0,
		ShowMsg = 1 << 0,
		KickToLogin = 1 << 1,
		Reconnect = 1 << 2,
		Disconnect = 1 << 3,
		KickToIndex = 1 << 4,
		ShowUncloseableMsg = 1 << 5,
		LeaveRoom = 1 << 6,
		AutoReconnect = 1 << 7,
	}
}
