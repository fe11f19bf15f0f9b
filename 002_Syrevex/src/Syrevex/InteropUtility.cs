using System;
using System.Runtime.InteropServices;

namespace  Syrevex
{
    public class InteropUtility
    {
        public static string FromNativeAnsiToString(IntPtr nativeCharPtr)
        {
            IntPtr buffer = (IntPtr)(nativeCharPtr);
            string value = Marshal.PtrToStringAnsi(buffer);
            return value;
        }

        public static string FromNativeUnicodeToString(IntPtr nativeWCharPtr)
        {
            IntPtr buffer = (IntPtr)(nativeWCharPtr);
            string value = Marshal.PtrToStringUni(buffer);
            return value;
        }
    }

}
