/*
 * Names the transport a connection runs over; Unknown is zero and so is the default value.
 */
namespace Fenleno.Network {
	public enum ConnectionImplType
	{ 
		Unknown = 0, 
		Http, 
		Socket, 
		WebSocket, 
	}
}
