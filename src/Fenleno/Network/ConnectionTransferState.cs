namespace Fenleno.Network {
	/// <summary>
	/// Idle is zero, so a new connection starts idle.
	/// </summary>
	public enum ConnectionTransferState
	{
		Idle = 0,
		Busy,
	}
}
