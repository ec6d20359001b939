/*
 * Copies text to the system clipboard only on Android, by calling a static copyToClipboard Java
 * method through Unity's Java bridge. On other platforms it does nothing, and any exception is
 * logged rather than thrown.
 */
using System;
using UnityEngine;

namespace Fenleno.Utils
{
    public static class PlatformTool
    {
        /// <summary>
        /// copy text to system clipboard
        /// </summary>
        public static void CopyToClipboard(string s)
        {
            try
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    var clazz = new AndroidJavaClass("com.fenleno.yiduolib.Utils");
                    string methedName = "copyToClipboard";
                    clazz.CallStatic(methedName, s);
                }

            }
            catch (Exception e)
            {
                Debug.LogError("CopyToClipboard error:" + e.Message);
            }
        }
    }
}
