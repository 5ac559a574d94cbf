/*
 * Names four marquee scroll directions with fixed values 0 to 3.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


using UICommons;

namespace FenmeVex.Controls.UserControl
{
    public enum MarqueeType
    {
        LeftToRight = 0,
        RightToLeft = 1,
        TopToBottom = 2,
        BottomToTop = 3,
    }

}
