/*
 * Contract for an object that receives network responses and network errors, each call returning a
 * bool result.
 */
namespace Fenleno.Network {
	public interface INetHandler
	{
		bool HandleResponse(NetResponse response);
		bool HandleNetError(NetError error);
	}
}
