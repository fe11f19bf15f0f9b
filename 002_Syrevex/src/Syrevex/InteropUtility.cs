/*
 * Converts null-terminated native strings to managed strings, ANSI or UTF-16; a zero pointer
 * yields null.
 */
using System;
using System.Runtime.InteropServices;

namespace  Syrevex
{
    public class InteropUtility
    {
        public static string FromNativeAnsiToString(IntPtr nativeCharPtr)
        {
            string value = Marshal.PtrToStringAnsi(nativeCharPtr);
            return value;
        }

        public static string FromNativeUnicodeToString(IntPtr nativeWCharPtr)
        {
            string value = Marshal.PtrToStringUni(nativeWCharPtr);
            return value;
        }
    }

}
