/*
 * Tells whether sending is idle or busy; Idle is zero, so it is the default.
 */
namespace Fenleno.Network {
	public enum SendState
	{ 
		Idle=0,
		Busy,
	}
}
