/*
 * Callback type that takes a network response and returns a bool result.
 */
namespace Fenleno.Network {
	public delegate bool NetResponseDelegate(NetResponse response);
}
