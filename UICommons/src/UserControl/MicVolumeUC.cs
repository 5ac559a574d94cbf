/*
 * Draws a microphone icon on a 24x24 canvas inside a Viewbox, so it scales to whatever size it is
 * given. A green rectangle is clipped to the capsule shape and sits under the white outline of the
 * same path. UpdateVolumeValue grows the rectangle upward from the capsule bottom and shifts the
 * clip the opposite way, so the fill always stays inside the fixed capsule. Hit testing is off, so
 * clicks pass through the icon.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace FenmeVex.Controls.UserControl
{
    /// <summary>
    /// 麦克风音量图标：话筒内的填充高度随音量(0-100)变化
    /// </summary>
    public class MicVolumeUC : System.Windows.Controls.UserControl
    {
        private Rectangle mLevelRect = null;

        public MicVolumeUC()
        {
            Canvas canvas = new Canvas();
            canvas.Width = 24;
            canvas.Height = 24;
            canvas.Background = Brushes.Transparent;

            mLevelRect = new Rectangle();
            mLevelRect.Fill = new SolidColorBrush(Color.FromRgb(0x3C, 0xD2, 0x6E));
            mLevelRect.Width = 6;
            mLevelRect.Height = 0;
            // Clone gives this rectangle its own geometry, whose Transform the control can set and
            // later change.
            mLevelRect.Clip = Geometry.Parse("M9,5 A3,3 0 0 1 15,5 L15,11 A3,3 0 0 1 9,11 Z").Clone();
            // The clip is in the rectangle's own coordinates. The capsule spans x 9..15 and y
            // 2..14 on the canvas, so shifting by (-9,-2) lines it up with a rectangle placed at
            // left 9, top 2.
            mLevelRect.Clip.Transform = new TranslateTransform(-9, -2);
            Canvas.SetLeft(mLevelRect, 9);
            Canvas.SetTop(mLevelRect, 2);
            canvas.Children.Add(mLevelRect);

            Path mic = new Path();
            mic.Stroke = Brushes.White;
            mic.StrokeThickness = 2;
            mic.StrokeStartLineCap = PenLineCap.Round;
            mic.StrokeEndLineCap = PenLineCap.Round;
            mic.Data = Geometry.Parse("M9,5 A3,3 0 0 1 15,5 L15,11 A3,3 0 0 1 9,11 Z M6,11 A6,6 0 0 0 18,11 M12,17 L12,21 M8,21 L16,21");
            canvas.Children.Add(mic);

            Viewbox box = new Viewbox();
            box.Child = canvas;
            Content = box;
            // Because IsHitTestVisible is false, mouse input goes to whatever lies under the icon.
            IsHitTestVisible = false;
        }

        /// <summary>
        /// 更新音量，volumePersent取0-100
        /// </summary>
        public void UpdateVolumeValue(double volumePersent)
        {
            // The input is clamped to 0..100. For example, -5 becomes 0 and 150 becomes 100.
            double v = Math.Max(0, Math.Min(100, volumePersent));
            // 12 is the capsule height, from y 2 to 14. For example, 50 gives a height of 6 and a
            // top of 8, and the clip Y of -8 keeps the clipped capsule at canvas y 2..14.
            double height = 12 * v / 100;
            mLevelRect.Height = height;
            Canvas.SetTop(mLevelRect, 14 - height);
            ((TranslateTransform)mLevelRect.Clip.Transform).Y = -(14 - height);
        }
    }
}
