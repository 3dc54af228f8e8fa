// Stands in for the sign-in library's SecureString helper: turns a SecureString back into a plain string.
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Sage.Core.Common.Security
{
    public static class SecureStringHelper
    {
        public static string convertToUnSecureString(SecureString secure)
        {
            IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(secure);
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
    }
}
