/*
 * Turns server replies into NetResponse objects and sorts them into success or error. A response
 * is built either from parsed JSON or from a binary frame whose header carries a sequence,
 * checksum and encryption mode ahead of a JSON body. Both paths end in Init, which reads errcode
 * and errmsg and copies routing fields from the originating request. NetUtils.HandleRawData drives
 * the flow: it builds the response, hands it to a raw listener, then either creates a NetError or
 * passes the response to the normal delegates. NetZone only holds per-zone addresses and tree ids,
 * with -1 as the default id.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.Network
{
   /**
    * 网络响应类
    */
   public class NetResponse : NetPackage
   {
      /**
       * 返回码
       */
      public int errorCode;
      /**
       * 返回消息
       */
      public string errorMsg;
      /**
       * 请求信息
       */
      public NetRequest request = null;
      /**
        * 数据解包检验失败
        */
      public bool IsCrcCheckFail { get; private set; }
      /**
       * 数据解码失败
       */
      public bool IsDecryptException { get; private set; }

      /**
       * 输出信息
       */
      public override string ToString()
      {
         return string.Format("[下行] {0}", base.ToString());
      }

      /**
       * 初始化
       */
      public void Init(NetRequest request, JObject data)
      {
         this.data = data;
         SetRequest(request);
         // A missing errcode reads as 0 and a missing errmsg as empty, so a body without them
         // counts as success. data must not be null, since GetValue is called on it.
         errorCode = data.GetValue("errcode")?.Value<int>() ?? 0;
         errorMsg = data.GetValue("errmsg")?.Value<string>() ?? "";
      }

      /**
       * 有效返回数据
       */
      public static NetResponse Create(NetRequest request, JObject data)
      {
         NetResponse response = new NetResponse();
         response.Init(request, data);
         return response;
      }
      /**
       * 流数据
       */
      public static NetResponse Create(NetRequest request, byte[] data)
      {
         NetResponse response = new NetResponse();
         try
         {
            // Header fields are read in order: message id (4 bytes), sequence, CRC, encryption
            // mode and protocol. textIndex marks where the body begins after them.
            Fenleno.IO.StreamReader reader = Fenleno.IO.StreamReader.CreateSegmentStreamReader(data);
            reader.ReadBytes(4);// MsgId
            response.sequence = reader.ReadInt();
            long crc = reader.ReadLong();//crc
            short encrypt = reader.ReadShort();
            reader.ReadInt();//protocol
            // Decryption rewrites data in place from textIndex onward using the encrypt mode,
            // leaving the header bytes as they were.
            int textIndex = reader.Index;
            //数据解密
            Fenleno.Utils.DataTool.DecryptData(ref data, encrypt, textIndex);
            //数据解包
            if (crc != 0)
            {
               // A header CRC of 0 skips the check. Otherwise the CRC is computed over the
               // decrypted body, and a mismatch only sets the flag; the body is still parsed.
               long contentCrc = Fenleno.Utils.DataTool.GetCrc32(data, textIndex, data.Length - textIndex);
               response.IsCrcCheckFail = crc != contentCrc;
            }
            JObject jData = JObject.Parse(System.Text.Encoding.UTF8.GetString(data, reader.Index, reader.Length - reader.Index));
            response.Init(request, jData);
         }
         catch (System.Exception ex)
         {
            // Any failure while reading, decrypting or parsing returns the empty response flagged
            // IsDecryptException, which HandleRawData turns into a decode error.
            response.IsDecryptException = true;
            UnityEngine.Debug.LogError(ex.StackTrace);
            return response;
         }
         return response;
      }


      /**
       * 设置请求
       */
      public void SetRequest(NetRequest request)
      {
         // With a null request only this field is set; the inherited routing fields are left
         // untouched.
         this.request = request;
         if (request != null)
         {
            this.zoneUrl = request.zoneUrl;
            this.protocol = request.protocol;
            this.protocolType = request.protocolType;
            this.connectionType = request.connectionType;
            this.fullUrl = request.fullUrl;
            this.connectionSequence = request.connectionSequence;
            this.isShowConnect = request.isShowConnect;
            this.isShowLog = request.isShowLog;
         }
      }

      /**
       * 获取字符串值
       */
      public string GetStrValue(string key)
      {
         // Returns null when there is no data or the key is absent.
         if (data != null)
         {
            JToken jToken = data.GetValue(key);
            if (jToken != null)
            {
               return jToken.Value<string>();
            }
         }
         return null;
      }
   }
   public class NetUtils
   {
      /**
       * 处理原始数据
       */
      public static void HandleRawData(string text, byte[] bytes, NetRequest request, out NetResponse response, out NetError error,
         NetResponseDelegate responseDelegate, NetResponseDelegate responseEvent, NetResponseDelegate rawResponseDelegate)
      {
         response = null;
         error = null;
         try
         {
            // Non-null text takes priority and is parsed as JSON; bytes is used only when text is
            // null.
            if (text != null)
            {
               JObject jdata = JObject.Parse(text);
               response = NetResponse.Create(request, jdata);
            }
            else
            {
               response = NetResponse.Create(request, bytes);
            }
            //原生消息回调
            if (rawResponseDelegate != null)
            {
               // The raw listener sees every response built here, including ones about to be
               // turned into errors.
               rawResponseDelegate(response);
            }
            // Checks run in a fixed order: server error code first, then decode failure, then CRC
            // failure. So a response carrying a nonzero code is reported as a server exception
            // even if its CRC flag is set.
            if (response.errorCode != 0)
            {
               if (NetConstant.isShowLog)
               {
                  UnityEngine.Debug.Log("HandleRawData.Get ServerException Response:" + response?.ToString());
               }
               error = NetError.Create(response, NetErrorType.ServerException);
            }
            else if (response.IsDecryptException)
            {
               error = NetError.Create(response, NetErrorType.DecodeError);
               error.errorMsg = "通讯数据解析失败";
               error.SetHandleType(NetErrorHandleType.KickToLogin);
               error.AddHandleType(NetErrorHandleType.Disconnect);
            }
            else if (response.IsCrcCheckFail)
            {
               error = NetError.Create(response, NetErrorType.CrcFail);
               error.errorMsg = "通讯数据校验失败";
               error.SetHandleType(NetErrorHandleType.KickToLogin);
               error.AddHandleType(NetErrorHandleType.Disconnect);
            }
            else
            {
               try
               {
                  // A responseDelegate returning true consumes the response. When it is null or
                  // returns false, responseEvent receives it instead.
                  if (responseDelegate == null || !responseDelegate.Invoke(response))
                  {
                     if(responseEvent != null)
                     {
                        responseEvent.Invoke(response);
                     }
                  }

               }
               catch (System.Exception ex)
               {
                  //监听器处理的异常
                  UnityEngine.Debug.LogError(ex.StackTrace);
                  // Exceptions thrown by listeners become a DecodeError that is only shown as a
                  // message, without kick or disconnect.
                  error = NetError.Create(response, NetErrorType.DecodeError);
                  error.errorMsg = "处理数据时遇问题\n" + ex.Message;
                  error.SetHandleType(NetErrorHandleType.ShowMsg);
               }
            }
         }
         catch (System.Exception ex)
         {
            //返回数据解析的异常
            UnityEngine.Debug.LogError(ex.StackTrace);
            // Failures outside the listeners, such as invalid JSON text or a throwing raw
            // listener, become HandleDataException. response may still be null at this point.
            error = NetError.Create(response, NetErrorType.HandleDataException);
            error.errorMsg = "解析数据时遇问题\n" + ex.Message;
            error.SetHandleType(NetErrorHandleType.ShowMsg);
         }
      }
   }
   /**
    * 分区信息
    */
   public class NetZone
   {
      /**
       * 区id
       */
      public int id;
      /**
       * 区名称
       */
      public string name;
      /**
       * http请求地址
       */
      public string httpUrl;
      /**
       * qq通讯树id
       */
      public int qqTreeId = -1;
      /**
       * qq通讯地址
       */
      public string qqUrl;
      /**
       * 微信通讯树id
       */
      public int wxTreeId = -1;
      /**
       * 微信通讯地址
       */
      public string wxUrl;
      /**
       * 游客通讯树id
       */
      public int guestTreeId = -1;
      /**
       * 游客通讯地址
       */
      public string guestUrl;
      /**
       * 苹果通讯树id
       */
      public int appleTreeId = -1;
      /**
       * 苹果通讯地址
       */
      public string appleUrl;
      /**
       * 自有通道树id
       */
      public int ownTreeId = -1;
      /**
       * 自有通道地址
       */
      public string ownUrl;
      /**
       * 枫lite
       */
      public string mapleUrl;
   }
}
