/*
 * Event data carrying one color, which is set at construction and read-only afterward.
 */
using System;
using System.Windows.Media;

namespace FenmeVex.View
{
    public class ColorEventArgs : EventArgs
    {
        public Color Color { get; private set; }

        public ColorEventArgs(Color color)
        {
            Color = color;
        }
    }
}
