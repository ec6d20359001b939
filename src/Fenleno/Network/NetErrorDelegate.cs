/*
 * Callback type that takes a network error and returns a bool result.
 */
namespace Fenleno.Network {
	public delegate bool NetErrorDelegate(NetError error);
}
