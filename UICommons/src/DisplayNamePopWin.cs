/*
 * A popup tied to a layout cell that shows one line of display-name text inside a small rounded,
 * semi-transparent box. Its look is chosen by the static Plat string while the content is built.
 * The base constructor calls CreatePopWinContent, so Plat must be non-null before any instance is
 * created, and the text block exists before UpdateDisplayName or UpdateFontSize is called. The
 * window starts with CanShow false, so it stays empty until a caller enables it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UICommons
{
    public sealed class DisplayNamePopWin:OLayoutCellPopWindow
    {
        /// <summary>
        /// Shared by every instance and read only in CreatePopWinContent; a null value makes the
        /// Equals call throw.
        /// </summary>
        public static string Plat { get; set; }
        private TextBlock mDisplayNameTb = null;
        public DisplayNamePopWin(string name, OLayoutCell cell)
            : base(name, cell)
        {
            mMargin2ParentFe = new Thickness(6, 10, 10, 6);
            SizeToContent = SizeToContent.WidthAndHeight;
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Bottom;
            Focusable = false;
            IsEnabled = false;
            // Overrides the true value set by the base constructor, so Show keeps Content null
            // until a caller sets CanShow.
            CanShow = false;
        }
        protected override FrameworkElement CreatePopWinContent()
        {
            Border b = new Border();
            mDisplayNameTb = new TextBlock();
            b.Child = mDisplayNameTb;

            // The comparison is ordinal and case-sensitive; any value matching neither branch
            // leaves the border and text block with default WPF styling.
            if (Plat.Equals("FenmeVex"))
            {
                b.Height = 28;
                b.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2a2e33"));
                b.Padding = new Thickness(6, 0, 6, 0);
                b.CornerRadius = new CornerRadius(2);
                b.VerticalAlignment = VerticalAlignment.Center;
                b.HorizontalAlignment = HorizontalAlignment.Center;
                b.Opacity = 0.8;


                // Text starts empty and is filled later through UpdateDisplayName.
                mDisplayNameTb.Text = "";
                mDisplayNameTb.TextTrimming = TextTrimming.CharacterEllipsis;
                mDisplayNameTb.TextAlignment = TextAlignment.Left;
                mDisplayNameTb.VerticalAlignment = VerticalAlignment.Center;
                mDisplayNameTb.HorizontalAlignment = HorizontalAlignment.Left;
                mDisplayNameTb.Foreground = Brushes.White;
                mDisplayNameTb.Opacity = 1;
                mDisplayNameTb.TextWrapping = TextWrapping.NoWrap;
            }

            else if (Plat.Equals("GalvelioDispatcher"))
            {
                b.Height = 28;
                b.Background = new SolidColorBrush(Colors.Black);
                b.Padding = new Thickness(6, 0, 6, 0);
                b.CornerRadius = new CornerRadius(3);
                b.VerticalAlignment = VerticalAlignment.Center;
                b.HorizontalAlignment = HorizontalAlignment.Center;
                b.Opacity = 0.75;


                mDisplayNameTb.Text = "";
                mDisplayNameTb.TextTrimming = TextTrimming.CharacterEllipsis;
                mDisplayNameTb.TextAlignment = TextAlignment.Left;
                mDisplayNameTb.VerticalAlignment = VerticalAlignment.Center;
                mDisplayNameTb.HorizontalAlignment = HorizontalAlignment.Left;
                mDisplayNameTb.Foreground = Brushes.White;
                mDisplayNameTb.Opacity = 0.9;
                mDisplayNameTb.TextWrapping = TextWrapping.NoWrap;
            }

            return b;
        }

        public void UpdateDisplayName(string displayName)
        {
            // Skips the assignment when the text is unchanged, so no relayout is triggered.
            if(mDisplayNameTb.Text!=displayName)
            {
                mDisplayNameTb.Text = displayName;
            }
        }

        public void UpdateFontSize(double fontSize)
        {
            // Only positive sizes are applied; for example, 0 or -2 leaves the current font size
            // in place, and an equal value is skipped.
            if (mDisplayNameTb.FontSize != fontSize&&fontSize>0)
            {
                mDisplayNameTb.FontSize = fontSize;
            }
        }
    }
}
