/*
 * String helpers: AnalysisCommon extracts one field value from an '&'-separated text, and
 * DecodeBase64 decodes Base64 text, falling back to the input.
 */
using log4net;
using FenmeVex.View.CallWindows;
using FenmeVex.ViewModel;
using System;
using System.Text;

namespace FenmeVex.View.Common
{
    class StringHandle
    {
        public static string AnalysisCommon(string src, string filter)
        {
            string result = string.Empty;
            int filter_length = filter.Length;

            // Uses the first occurrence of the filter and returns the text after it, up to the
            // next '&'. Example: src "a=1&name=bob&x=2" with filter "name=" gives "bob". An absent
            // filter gives an empty string.
            int field_point = src.IndexOf(filter);

            if(field_point != (-1))
            {
                result = src.Substring(field_point + filter_length);
                int wrap_point = result.IndexOf("&");
                if(wrap_point != -1)
                {
                    result = result.Substring(0, wrap_point);
                }
            }

            return result;
        }
        
        public static string DecodeBase64(Encoding encode, string result)
        {
            string decode = string.Empty;
            try
            {
                // Invalid or null Base64 input is caught and returned unchanged, so the result can
                // be either decoded text or the raw input.
                byte[] bytes = Convert.FromBase64String(result);
                decode = encode.GetString(bytes);
            }
            catch
            {
                decode = result;
            }

            return decode;
        }
    }
}
