/*
 * Holds the fields of a Windows BITMAPINFOHEADER in the same order, describing a
 * device-independent bitmap's size, dimensions, bit depth and compression.
 */
namespace DataTypeSpirit
{
    public struct DIBitmapInfoHeader
    {
        public uint biSize;
        public int biWidth;
        public int biHeight;
        public short biPlanes;
        public short biBitCount;
        public uint biCompression;
        public uint biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;
    };  
}
