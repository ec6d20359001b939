// Stand-in for UnityEngine's Android Java bridge (AndroidJavaObject/AndroidJavaClass): records each call and returns the default value.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>No Java VM runs here: a call is recorded in StandIn.AndroidBridge.Calls as "class.method(args)".</summary>
    public class AndroidJavaObject : System.IDisposable
    {
        protected readonly string m_ClassName;

        internal AndroidJavaObject(string className) { m_ClassName = className; }

        public void CallStatic(string methodName, params object[] args) { StandIn.AndroidBridge.Record(m_ClassName, methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { StandIn.AndroidBridge.Record(m_ClassName, methodName, args); return default(T); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace StandIn
{
    public static class AndroidBridge
    {
        /// <summary>Every call made through the bridge, in order.</summary>
        public static readonly List<string> Calls = new List<string>();

        internal static void Record(string className, string methodName, object[] args)
        {
            Calls.Add(className + "." + methodName + "(" + string.Join(", ", args ?? new object[0]) + ")");
        }
    }
}
