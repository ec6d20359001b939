/*
 * Describes one network failure and how to handle it, where handleType is a bit mask of
 * NetErrorHandleType flags. The response-based Create copies the server's code and message, then
 * takes the mask from a static table loaded by SetHandleDatas or falls back to built-in rules for
 * a few codes. NetConnection.GetNetError reads the mask and may rewrite it before passing the
 * error on.
 */
using System;
using System.Collections.Generic;
using Fenleno.IO;

namespace Fenleno.Network
{
    public class NetError
    {
        public NetRequest request;
        public NetResponse response;
        public string protocol;

        public int retCode;
        public string retErrorMsg;

        public string errorMsg;
        /// <summary>
        /// Errors built without a rule default to just showing a message.
        /// </summary>
        public int handleType = (int)NetErrorHandleType.ShowMsg;
        public NetErrorType type;

        public object handleParams;
        /// <summary>
        /// Static, so it is shared by every error; the key is the server error code.
        /// </summary>
        protected static Dictionary<int, NetErrorHandleData> handleTypeDic;
        public ConnectionType connectionType;

        public static void SetHandleDatas(List<NetErrorHandleData> list)
        {
            // A null list empties the table; an empty list does too, so every code then uses the
            // built-in rules.
            if (list == null)
            {
                handleTypeDic?.Clear();
            }
            else
            {
                if (handleTypeDic == null)
                {
                    handleTypeDic = new Dictionary<int, NetErrorHandleData>(list.Count);
                }
                else
                {
                    handleTypeDic.Clear();
                }

                foreach (var data in list)
                {
                    // For duplicate codes, the first entry wins.
                    if (!handleTypeDic.ContainsKey(data.errorCode))
                    {
                        handleTypeDic.Add(data.errorCode, data);
                    }
                }
            }
        }

        public override string ToString()
        {
            // The protocol comes from the request, then the response, then "None".
            return string.Format("[网络异常] type:{0} protocol:{1} tip:{2} retCode:{3} handleType:{4}", type,
                request?.protocol ?? response?.protocol ?? "None", errorMsg, retCode, handleType);
        }

        public static NetError Create(NetRequest request, string errorMsg, NetErrorType type)
        {
            return
                new NetError()
                {
                    type = type, request = request,
                    protocol = request?.protocol ?? "",
                    errorMsg = errorMsg
                };
        }

        /// <summary>
        /// The response is used without a null check. A table entry replaces the whole mask;
        /// otherwise the listed codes get KickToLogin plus Disconnect, RequestTooFast gets
        /// Reconnect, and all others keep ShowMsg.
        /// </summary>
        public static NetError Create(NetResponse response, NetErrorType type)
        {
            NetError error = new NetError()
            {
                type = type,
                request = response.request,
                response = response,
                protocol = response.protocol,
                retCode = response.errorCode,
                retErrorMsg = response.errorMsg,
                errorMsg = response.errorMsg
            };

            NetErrorHandleData data;
            if (handleTypeDic != null && handleTypeDic.TryGetValue(error.retCode, out data))
            {
                error.SetHandleTypeByIntValue(data.handleType);
            }
            else
            {
                if (error.retCode == NetErrorCode.LoginQueueFull ||
                    error.retCode == NetErrorCode.SdkTokenExpire ||
                    error.retCode == NetErrorCode.ErrorSequence ||
                    error.retCode == NetErrorCode.KickOutAntiaddiction ||
                    error.retCode == NetErrorCode.SessionInvalid ||
                    error.retCode == NetErrorCode.StageIllegalState ||
                    error.retCode == NetErrorCode.IllegalArgument)
                {
                    error.SetHandleType(NetErrorHandleType.KickToLogin);
                    error.AddHandleType(NetErrorHandleType.Disconnect);
                }
                else if (error.retCode == NetErrorCode.RequestTooFast)
                {
                    error.SetHandleType(NetErrorHandleType.Reconnect);
                }
            }

            return error;
        }

        public bool IsMatchHandleType(NetErrorHandleType targetHandleType)
        {
            // True if any bit of the target is set; a KickToLogin|Disconnect mask matches
            // Disconnect.
            return (handleType & (int)targetHandleType) != 0;
        }

        public void SetHandleTypeByIntValue(int handleType)
        {
            this.handleType = handleType;
        }

        public void SetHandleType(NetErrorHandleType handleType)
        {
            // Replaces the whole mask, whereas AddHandleType ORs a flag in.
            this.handleType = (int)handleType;
        }

        public void AddHandleType(NetErrorHandleType handleType)
        {
            this.handleType |= (int)handleType;
        }
    }
}
