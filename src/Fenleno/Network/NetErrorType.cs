namespace Fenleno.Network {
	public enum NetErrorType
	{
		Unknown = 0,
		ConnectionAttemptFail,
		ConnectionTimeout,
		ConnectionLose,
		CrcFail,
		ServerException,
		DecodeError,
		LoginError,
		HeartBeatTimeout,
		InactiveConnection,
		Reconnection,
		AddressInvalid,
		
		/// <summary>
		/// Values past HttpError cover send, receive and handling failures.
		/// </summary>
		HttpError,

		/// <summary>
		/// 发送封包阶段失败，包括：
		/// - 异步发操作失败
		/// 
		/// 详细判定数据可根据 NetErrorData.rawErrorCode 判断，目前应当为 SocketError
		/// </summary>
		ClientNetworkError,

		/// <summary>
		/// 接收响应阶段失败，包括：
		/// - 异步收操作失败
		/// </summary>
		ServerNetworkError,

		/// <summary>
		/// 收包业务逻辑发生异常，
		/// 包括：
		/// - 协议解析逻辑异常
		/// - 协议处理逻辑异常（但不包括 MT 异常处理，目前需要框架内需要针对每个线程捕获类似的处理逻辑）
		/// </summary>
		HandleDataException,
	}
}
