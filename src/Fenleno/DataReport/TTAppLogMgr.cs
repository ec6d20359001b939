/*
 * Bridges to a native Java class on Android through static JNI calls. CallStatic and
 * CallStaticReturnValue load the class on each call, invoke a named static method with the given
 * arguments, and log rather than rethrow any exception. Each public wrapper maps to one Java
 * method name. On any other platform nothing is called, and CallStaticReturnValue returns its
 * default.
 */
using UnityEngine;

namespace Fenleno.DataReport
{
    public class TTAppLogMgr
    {
        public static string GetDeviceUid()
        {
            // Null is the default, so on any non-Android platform or after a failed call this
            // falls through to a newly generated id.
            string uid = CallStaticReturnValue<string>("getDeviceId", null);
            if (string.IsNullOrEmpty(uid))
            {
                uid = Pathfinding.Util.Guid.NewGuid().ToString();
            }
            //为兼容巨量引擎字段格式，将原有字段进行sha1加密
            if (uid.Length > 50)
                uid = Fenleno.Utils.DataTool.GetSha1(uid);
            return uid;
        }
        
        public static T CallStaticReturnValue<T>(string functionName, T defaultValue, params object[] args)
        {
            try
            {
                // The using declaration disposes the AndroidJavaClass when this block ends, after
                // the call has returned its value. On iPhone and every other platform nothing is
                // called and defaultValue is returned.
                if (Application.platform == RuntimePlatform.Android)
                {
                    using AndroidJavaClass cls = new AndroidJavaClass("com.fenleno.torrevan.mining.sdk.TTAppLogLiteSDK");
                    return cls.CallStatic<T>(functionName, args);
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    
                }
            }
            catch (System.Exception e)
            {
                // Exceptions from the Java side are logged and swallowed, so callers see
                // defaultValue instead of an error.
                Debug.LogError("CallStatic error:"+ e.Message);
            }
            return defaultValue;
        }
        
        /// <summary>
        /// Same pattern as CallStaticReturnValue, for Java methods whose result is not needed.
        /// </summary>
        public static void CallStatic(string functionName, params object[] args)
        {
            try
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    using AndroidJavaClass cls = new AndroidJavaClass("com.fenleno.torrevan.mining.sdk.TTAppLogLiteSDK");
                    cls.CallStatic(functionName, args);
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("CallStatic error:"+ e.Message);
            }
        }
        
        /// <summary>
        /// 注册新客
        ///
        /// 说明：调用此方法用于统计新客数据
        /// </summary>
        /// <param name="method">注册新客的方式，如微信、QQ、手机等</param>
        public static void SetRegister(string method)
        {
            CallStatic("setRegister", method);
        }
        
        /// <summary>
        /// 用户登陆成功 回流用户
        ///
        /// SetLogin 用于标记登陆成功用户，如果是新用户，会自动标记并触发SetRegister接口调用。为了避免回流用户被统计为新用户，需要严格测试验证
        /// </summary>
        /// <param name="method">注册新客的方式，如微信、QQ、手机等</param>
        public static void SetLogin(string method)
        {
            CallStatic("setLogin", method);
        }
        
        /// <summary>
        /// 设置用户的唯一id
        ///
        /// 说明：该方法通常在登陆成功后调用，长数字字符串类型
        /// 例即：channel-10000000000
        /// 字段结构：渠道标识码-收集的唯一设备标识
        /// </summary>
        /// <param name="uid">用户唯一标识</param>
        public static void SetUserUid(string uid)
        {
            CallStatic("setUserUID", uid);
        }
        
        /// <summary>
        /// 自定义事件
        /// </summary>
        /// <param name="eventName">事件名称</param>
        /// <param name="jsonStr">事件属性-json</param>
        public static void NotifyCustomEvent(string eventName, string jsonStr)
        {
            CallStatic("notifyCustomEvent", eventName, jsonStr);
        }
        
        /// <summary>
        /// 设置用户等级
        /// </summary>
        /// <param name="level">用户等级</param>
        public static void SetHeaderInfo(int level)
        {
            CallStatic("setHeaderInfo", level);
        }
    }
}
