/*
 * Pairs a server colour string with a WPF Color, either parsed from the string or given by the
 * caller.
 */
using System;
using System.Globalization;
using System.Windows.Media;

namespace FenmeVex.View
{
    /// <summary>
    /// 白板颜色：服务端的RGBA字符串（#rrggbbaa）与对应的绘制颜色
    /// </summary>
    public class WhiteboardColorData
    {
        public string RgbaStr { get; private set; }

        public Color Color { get; private set; }

        public WhiteboardColorData(string rgbaStr)
        {
            RgbaStr = rgbaStr;
            uint rgba = uint.Parse(rgbaStr.TrimStart('#'), NumberStyles.HexNumber);
            // The last byte is alpha: "#ff000080" gives A 0x80, R 0xff, G 0 and B 0, while
            // "#ffffff" parses as 0x00ffffff and gives A 0xff, R 0, G 0xff, B 0xff. Non-hex text
            // makes uint.Parse throw.
            Color = Color.FromArgb((byte)(rgba & 0xff), (byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8));
        }

        public WhiteboardColorData(string rgbaStr, Color color)
        {
            RgbaStr = rgbaStr;
            Color = color;
        }
    }
}
