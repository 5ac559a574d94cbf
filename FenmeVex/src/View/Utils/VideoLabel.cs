/*
 * Shows content in a borderless, transparent, non-activating window laid over a parent window.
 * SetPosition stores an offset, an optional fixed size and an alignment, then calls
 * UpdatePosition. UpdatePosition computes Left and Top from the parent's screen area and the
 * label's own ActualWidth and ActualHeight. Content goes into one clipping Grid through SetChild,
 * and the two Margin animation methods act on every child of that Grid. SetPosition can swap the
 * parent, and the flag set by SetParentFullScreenState changes how the parent's area is read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace FenmeVex.View.Utils
{
    /// <summary>
    /// 浮在父窗口上的透明标签窗口(字幕等)：内容放在一个Grid里，
    /// 按SetPosition给出的对齐方式和偏移摆放在父窗口上，父窗口移动或改变大小后调用UpdatePosition重新摆放
    /// </summary>
    public class VideoLabel : Window
    {
        private Window mParentWin;
        private Grid mGrid;
        private int mOffsetX = 0;
        private int mOffsetY = 0;
        private int mLabelWidth = 0;
        private int mLabelHeight = 0;
        private HorizontalAlignment mHorizontalAlignment = HorizontalAlignment.Center;
        private VerticalAlignment mVerticalAlignment = VerticalAlignment.Center;
        /// <summary>
        /// Changed only through SetParentFullScreenState; when true, UpdatePosition measures the
        /// parent's content on screen instead of using its Left and Top.
        /// </summary>
        private bool mParentIsInFullScreen = false;

        public VideoLabel(Window parentWin)
        {
            mParentWin = parentWin;

            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            ShowActivated = false;
            Focusable = false;
            // The label takes neither focus nor activation and is skipped by WPF hit testing.
            IsHitTestVisible = false;

            mGrid = new Grid();
            // Children larger than the label are cut at its edges, which keeps a scrolled caption
            // inside the window.
            mGrid.ClipToBounds = true;
            Content = mGrid;

            // When the parent is not yet loaded, the owner is left unset here and is assigned
            // later by Show.
            if (mParentWin != null && mParentWin.IsLoaded)
            {
                Owner = mParentWin;
            }
        }

        /// <summary>
        /// 标签的内容，替换原有内容
        /// </summary>
        public void SetChild(UIElement child)
        {
            mGrid.Children.Clear();
            if (child != null)
            {
                mGrid.Children.Add(child);
            }
        }

        /// <summary>
        /// 标签在父窗口上的位置：x、y为相对对齐位置的偏移，width、height为0时随内容大小
        /// </summary>
        public void SetPosition(int x, int y, int width, int height, HorizontalAlignment horizontalAlignment,
            VerticalAlignment verticalAlignment, Window parentWin = null, bool topmost = false)
        {
            mOffsetX = x;
            mOffsetY = y;
            mLabelWidth = width;
            mLabelHeight = height;
            mHorizontalAlignment = horizontalAlignment;
            mVerticalAlignment = verticalAlignment;
            if (parentWin != null)
            {
                mParentWin = parentWin;
            }
            Topmost = topmost;

            // Both sizes must be positive for a fixed size; if either is zero the window sizes to
            // its content, so width 300 with height 0 still sizes to content.
            if (mLabelWidth > 0 && mLabelHeight > 0)
            {
                SizeToContent = SizeToContent.Manual;
                Width = mLabelWidth;
                Height = mLabelHeight;
            }
            else
            {
                SizeToContent = SizeToContent.WidthAndHeight;
            }
            UpdatePosition();
        }

        public void SetParentFullScreenState(bool parentIsInFullScreen)
        {
            mParentIsInFullScreen = parentIsInFullScreen;
        }

        /// <summary>
        /// Hides Window.Show with new, so a call through a Window-typed reference runs the base
        /// method and skips the owner and position steps.
        /// </summary>
        public new void Show()
        {
            if (Owner == null && mParentWin != null && mParentWin.IsLoaded)
            {
                Owner = mParentWin;
            }
            base.Show();
            UpdatePosition();
        }

        /// <summary>
        /// 按父窗口当前的位置和大小重新摆放
        /// </summary>
        public void UpdatePosition()
        {
            if (mParentWin == null || !mParentWin.IsLoaded)
                return;

            double parentLeft = mParentWin.Left;
            double parentTop = mParentWin.Top;
            double parentWidth = mParentWin.ActualWidth;
            double parentHeight = mParentWin.ActualHeight;
            if (mParentIsInFullScreen || mParentWin.WindowState == WindowState.Maximized)
            {
                // 最大化或全屏时Left、Top仍是还原时的位置，改用窗口内容在屏幕上的位置
                FrameworkElement content = mParentWin.Content as FrameworkElement;
                PresentationSource source = content != null ? PresentationSource.FromVisual(content) : null;
                if (source != null && source.CompositionTarget != null)
                {
                    // PointToScreen gives device pixels; TransformFromDevice turns them into the
                    // DIPs that Left and Top use, so 150 pixels at 150% scaling become 100.
                    Point pos = source.CompositionTarget.TransformFromDevice.Transform(content.PointToScreen(new Point(0, 0)));
                    parentLeft = pos.X;
                    parentTop = pos.Y;
                    parentWidth = content.ActualWidth;
                    parentHeight = content.ActualHeight;
                }
            }

            double width = ActualWidth;
            double height = ActualHeight;
            double left = parentLeft + mOffsetX;
            double top = parentTop + mOffsetY;
            // Alignments other than Center and Right, such as Left or Stretch, keep the plain
            // offset from the parent's left edge. Example: a parent at 100 that is 800 wide, a
            // label 200 wide, Center and offset 0 give 100 + 300 = 400.
            if (mHorizontalAlignment == HorizontalAlignment.Center)
            {
                left = parentLeft + (parentWidth - width) / 2 + mOffsetX;
            }
            else if (mHorizontalAlignment == HorizontalAlignment.Right)
            {
                left = parentLeft + parentWidth - width + mOffsetX;
            }
            if (mVerticalAlignment == VerticalAlignment.Center)
            {
                top = parentTop + (parentHeight - height) / 2 + mOffsetY;
            }
            else if (mVerticalAlignment == VerticalAlignment.Bottom)
            {
                // Example: parent top 50, parent height 600, label 40 high and offset -20 give 50
                // + 600 - 40 - 20 = 590.
                top = parentTop + parentHeight - height + mOffsetY;
            }
            Left = left;
            Top = top;
        }

        /// <summary>
        /// 内容滚动(字幕横向滚动)：动画作用在内容的Margin上
        /// </summary>
        public void RunGridThicknessAnimation(ThicknessAnimation animation)
        {
            // Each FrameworkElement child gets the same animation on its Margin; other UIElements
            // are skipped.
            foreach (UIElement child in mGrid.Children)
            {
                FrameworkElement element = child as FrameworkElement;
                if (element != null)
                {
                    element.BeginAnimation(FrameworkElement.MarginProperty, animation);
                }
            }
        }

        public void EndThicknessScroll()
        {
            foreach (UIElement child in mGrid.Children)
            {
                FrameworkElement element = child as FrameworkElement;
                if (element != null)
                {
                    // Passing null removes the animation, so Margin falls back to its base value,
                    // which the next line then sets to zero.
                    element.BeginAnimation(FrameworkElement.MarginProperty, null);
                    element.Margin = new Thickness(0);
                }
            }
        }
    }
}
