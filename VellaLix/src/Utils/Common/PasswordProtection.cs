/*
 * Wraps two native WinXYSDK.dll routines that transform password bytes, taking UTF-8 text on one
 * side and base64 on the other. The base64 string from protect is the input that unprotect decodes
 * and hands back to the native reverse routine.
 */
using System.Runtime.InteropServices;
using System;
using System.Text;

namespace VellaLix.Utils.Common
{

    public class PasswordProtection
    {
        [DllImport("WinXYSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int protectPassword(byte[] plain, int len, byte[] output);
        [DllImport("WinXYSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int unprotectPassword(byte[] encrypted, int len, byte[] output);

        public static string protect(string password) {

            byte[] pwd_array = Encoding.UTF8.GetBytes(password); 
            // Output space is twice the input length, so a 10-byte password gets a 20-byte buffer;
            // only the out_len bytes reported by the native call are encoded.
            int out_capacity = pwd_array.Length * 2;
            byte[] out_array = new byte[out_capacity];
            int out_len = protectPassword(pwd_array, pwd_array.Length, out_array);
            return Convert.ToBase64String(out_array, 0, out_len);
        }

        public static string unprotect(string encrypted) {

            // Invalid base64 throws FormatException, which is not caught here.
            byte[] pwd_array_encoded = System.Convert.FromBase64String(encrypted);
            int out_capacity = pwd_array_encoded.Length * 2;
            byte[] out_array = new byte[out_capacity];
            int out_len = unprotectPassword(pwd_array_encoded, pwd_array_encoded.Length, out_array);
            return Encoding.UTF8.GetString(out_array, 0, out_len);
        }
    }
}
