/*
 * Computes the 32-byte SHA-256 digests used to sign request URLs, over the UTF-8 path and at most
 * the first 100 body bytes. The keyed overload hashes in managed code with the key placed between
 * path and body; the keyless overload passes the path and body prefix to getSHA256Signature in
 * WinXYSDK.dll.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VellaLix.Utils.Common
{
    class RestStringSign
    {
        [DllImport("WinXYSDK.dll", EntryPoint = "getSHA256Signature", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetSHA256Signature(byte[] uri, int uriLen, byte[] data, int dataLen, [Out] byte[] sig);

        public static byte[] sign(string urlPath, byte[] dataBytes, string key)
        {
            byte[] uri = Encoding.UTF8.GetBytes(urlPath);
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);

            using (MemoryStream msigndata = new MemoryStream())
            {
                try
                {
                    // Hash input order is path, key, body prefix; a 250-byte body contributes only
                    // its first 100 bytes.
                    msigndata.Write(uri, 0, uri.Length);
                    msigndata.Write(keyBytes, 0, keyBytes.Length);

                    if (dataBytes != null)
                    {
                        int contentMinLen = Math.Min(dataBytes.Length,
                            100);
                        msigndata.Write(dataBytes, 0, contentMinLen);
                    }

                    // ComputeHash reads from the current position, so the stream is rewound after
                    // writing.
                    msigndata.Position = 0;

                    using (SHA256 sha256 = SHA256.Create())
                    {
                        return sha256.ComputeHash(msigndata);
                    }
                }
                catch (System.Exception)
                {
                }
            }
            // Reached only when hashing threw; callers receive null.
            return null;
        }

        public static byte[] sign(string urlPath, byte[] dataBytes)
        {
            byte[] uri = Encoding.UTF8.GetBytes(urlPath);
            // 32 bytes is the SHA-256 digest size, filled in by the native call.
            byte[] result = new byte[32];

            // A null body is passed as a null array with length 0.
            int contentMinLen = Math.Min(100,
                                    (dataBytes == null ? 0 : dataBytes.Length));

            GetSHA256Signature(uri, uri.Length, dataBytes,
                contentMinLen, result);

            return result;
        }
    }
}
