namespace Fenleno.Network {
	/// <summary>
	/// Both values equal -1, so Idle and Busy cannot be told apart.
	/// </summary>
	public enum ConnectionTransferState
	{
		Idle = -1,
		Busy = -1,
	}
}
