/*
 * Two WPF-side helpers: one copies a bitmap application resource into unmanaged memory as raw
 * 32-bit pixels, the other builds a Uri that falls back to a fixed placeholder address instead of
 * throwing. HttpConnector builds its URIs with the latter, so a malformed URL there becomes a
 * request to the placeholder rather than an exception.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices; //include for Marshal.AllocHGlobal function
using System.Windows;
using log4net;
using System.Resources;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Media;

namespace VellaLix.Utils
{
    public class ResourceHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ResourceHelper).Name);

        //function to return raw 32bpp bitmap data from WPF application resources, together with its dimensions.
        public static IntPtr GetBitmapDataById(ref int w, ref int h, string resId)
        {
            Application app = Application.Current;
            BitmapImage bitmapImage = null;
            IntPtr pData = IntPtr.Zero;

            try
            {
                // A missing key throws and a resource that is not a BitmapImage fails the cast;
                // both are caught below.
                bitmapImage = (BitmapImage)app.FindResource(resId);
                if (null != bitmapImage)
                {
                    // Other pixel formats return IntPtr.Zero and leave w and h unchanged.
                    if (bitmapImage.Format == PixelFormats.Bgra32 ||
                   bitmapImage.Format == PixelFormats.Pbgra32)
                    {
                        w = bitmapImage.PixelWidth;
                        h = bitmapImage.PixelHeight;
                        // A 16×16 image needs 16*16*4 = 1024 bytes with a row stride of 64; the
                        // empty Int32Rect copies the whole image.
                        pData = Marshal.AllocHGlobal(w * h * 4);//this memory should be freed somewhere if it's no longer used
                        bitmapImage.CopyPixels(new Int32Rect(), pData, w * h * 4, w * 4);
                        return pData;
                    }
                }
            }
            catch(Exception e)
            {
                log.Error(e.StackTrace.ToString());
            }
           
            // Returned when the resource is missing, has another format, or copying failed.
            return IntPtr.Zero;
        }

        public static Uri CreateUri(string uri)
        {
            // Expects an absolute URI string; any failure, including null, is logged and replaced
            // by the placeholder address, so callers never get an exception here.
            Uri result;

            try
            {
                result = new Uri(uri);
            }
            catch (System.Exception ex)
            {
                log.Error("create new uri Exception, e: " + ex + ", uri: " + (uri == null ? "null" : uri));
                result = new Uri("http://uri-error.example/");
            }

            return result;
        }
    }

}
