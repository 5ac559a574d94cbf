/*
 * Recovers text whose UTF-8 bytes were decoded with the system default code page. It re-encodes
 * the input with that default encoding. When non-ASCII bytes appear and the default is not UTF-8,
 * it re-decodes them strictly as UTF-8, and it falls back to the unchanged input if that fails.
 */
using System;
using System.Text;

namespace FenmeVex.Common
{
    /// <summary>
    /// 字符串编码识别：本地层传来的字符串可能是按系统默认编码解出的UTF-8字节
    /// </summary>
    public class StringEncoding
    {
        /// <summary>
        /// Throwing on invalid bytes, instead of substituting, lets the catch below reject data
        /// that isn't UTF-8.
        /// </summary>
        private static readonly UTF8Encoding mStrictUtf8 = new UTF8Encoding(false, true);

        /// <summary>
        /// 识别字符串原始字节的编码（最多检查前maxLength个字节），result为按识别出的编码重新解出的字符串
        /// </summary>
        public static Encoding DetectStringEncoding(string input, out string result, int maxLength)
        {
            result = input;
            if (string.IsNullOrEmpty(input))
            {
                return Encoding.Default;
            }

            byte[] bytes = Encoding.Default.GetBytes(input);
            bool hasMultiByte = false;
            // Only this scan is limited to maxLength; the decode below always uses every byte.
            int count = Math.Min(bytes.Length, maxLength);
            for (int i = 0; i < count; i++)
            {
                if (bytes[i] >= 0x80)
                {
                    hasMultiByte = true;
                    break;
                }
            }
            if (!hasMultiByte || Encoding.Default.CodePage == Encoding.UTF8.CodePage)
            {
                return Encoding.Default;
            }

            try
            {
                result = mStrictUtf8.GetString(bytes);
                return Encoding.UTF8;
            }
            catch (DecoderFallbackException)
            {
                result = input;
                return Encoding.Default;
            }
        }
    }
}
