/*
 * Names the integer result codes that NetError.Create compares with a response's errorCode, and
 * defines NetErrorHandleData, one table row mapping a code to a handle-type mask.
 */
namespace Fenleno.Network
{
    public class NetErrorCode
    {
        // ERROR CODE
        public const int LoginQueueFull = -6;
        public const int SdkTokenExpire = -5;
        public const int ErrorSequence = -4;
        public const int FormatError = -3;
        public const int CrcError = -2;
        public const int DecryptError = -1;
        public const int Success = 0;
        public const int IllegalArgument = 1;
        public const int RequestTooFast = 2; // 特征：请求过快
        public const int SessionInvalid = 3; // 发生条件：1-无效的账号密码（用户名/密码错误）、且重连时重连次数用完后，发生3 2-登录后第二次登录会出现3 3-空闲123秒被踢；特征：session地址时不时的错误
        public const int CdkeyError = 4;
        public const int StageIllegalState = 5;
        public const int StageIllegalUuid = 6;
        public const int StageIllegalAction = 7;
        public const int TestClosed = 8;
        public const int KickOutAntiaddiction = 9; // 特征：服务器主动踢下线
        public const int RegistExistAccount = 45; // 注册时账号已存在
        public const int InBanActionTime = 84;
        public const int HeartGameRoomClosed = 503; //游戏关闭
        public const int EnterGameRoomClosed = 1101; //游戏关闭
    }

    public class NetErrorHandleData
    {
        public int errorCode;
        /// <summary>
        /// Raw mask applied with SetHandleTypeByIntValue; it overrides the built-in rules for that
        /// code.
        /// </summary>
        public int handleType;
        public string comment;
    }
}
