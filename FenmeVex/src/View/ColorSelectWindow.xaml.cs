/*
 * Pen color palette. Every color button uses one click handler, which maps the sender to a color
 * and raises ColorSelected with it.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace FenmeVex.View
{
    /// <summary>
    /// 画笔颜色选择窗口
    /// </summary>
    public partial class ColorSelectWindow : Window
    {
        public event EventHandler<ColorEventArgs> ColorSelected;

        public ColorSelectWindow()
        {
            InitializeComponent();
        }

        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            // Blue is the fallback for any sender other than the yellow, black and red buttons.
            Color color = Colors.Blue;
            if (sender == yellowBtn)
            {
                color = Colors.Yellow;
            }
            else if (sender == blackBtn)
            {
                color = Colors.Black;
            }
            else if (sender == redBtn)
            {
                color = Colors.Red;
            }

            // With no subscribers the click has no effect.
            if (ColorSelected != null)
            {
                ColorSelected(this, new ColorEventArgs(color));
            }
        }
    }
}
