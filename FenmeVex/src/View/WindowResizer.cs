/*
 * Lets a borderless window be moved and resized from edge elements. The element's Name picks one
 * of eight directions, which sets a matching resize cursor. While the left button is down, it also
 * starts the system resize loop by sending WM_SYSCOMMAND to the window handle. dragWindow moves
 * the whole window with DragMove.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace FenmeVex.View
{
    /// <summary>
    /// 无边框窗口的拖动和改变大小：窗口边缘的矩形按名字(top、bottom、left、right、topLeft...)决定方向
    /// </summary>
    public class WindowResizer
    {
        /// <summary>
        /// These values are added to SC_SIZE in resizeWindow, so changing them changes which edge
        /// the system resizes.
        /// </summary>
        private enum ResizeDirection
        {
            Left = 1,
            Right = 2,
            Top = 3,
            TopLeft = 4,
            TopRight = 5,
            Bottom = 6,
            BottomLeft = 7,
            BottomRight = 8,
        }

        /// <summary>
        /// Keys are matched with the default case-sensitive comparer, so a name such as "TopLeft"
        /// is not found.
        /// </summary>
        private static readonly Dictionary<string, ResizeDirection> sDirections = new Dictionary<string, ResizeDirection>
        {
            { "left", ResizeDirection.Left },
            { "right", ResizeDirection.Right },
            { "top", ResizeDirection.Top },
            { "topLeft", ResizeDirection.TopLeft },
            { "topRight", ResizeDirection.TopRight },
            { "bottom", ResizeDirection.Bottom },
            { "bottomLeft", ResizeDirection.BottomLeft },
            { "bottomRight", ResizeDirection.BottomRight },
        };

        private Window mWindow;

        public WindowResizer(Window window)
        {
            mWindow = window;
        }

        public void resizeWindow(object sender)
        {
            ResizeDirection direction;
            // Nothing happens for an unnamed or unknown sender, or when the left button is up.
            if (GetDirection(sender, out direction) && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                IntPtr hwnd = new WindowInteropHelper(mWindow).Handle;
                // Example: a sender named bottomRight gives wParam 0xF000 + 8 = 0xF008.
                Win32.SendMessage(hwnd, Win32.WM_SYSCOMMAND, Win32.SC_SIZE + (int)direction, 0);
            }
        }

        public void displayResizeCursor(object sender)
        {
            ResizeDirection direction;
            if (!GetDirection(sender, out direction))
                return;

            // Senders whose names are not in the map leave the cursor unchanged, because
            // GetDirection returned false above.
            switch (direction)
            {
                case ResizeDirection.Left:
                case ResizeDirection.Right:
                    mWindow.Cursor = Cursors.SizeWE;
                    break;
                case ResizeDirection.Top:
                case ResizeDirection.Bottom:
                    mWindow.Cursor = Cursors.SizeNS;
                    break;
                case ResizeDirection.TopLeft:
                case ResizeDirection.BottomRight:
                    mWindow.Cursor = Cursors.SizeNWSE;
                    break;
                case ResizeDirection.TopRight:
                case ResizeDirection.BottomLeft:
                    mWindow.Cursor = Cursors.SizeNESW;
                    break;
            }
        }

        public void resetCursor()
        {
            // While the button is held, the current cursor is kept, so a resize cursor stays in
            // place during a drag.
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                mWindow.Cursor = Cursors.Arrow;
            }
        }

        public void dragWindow()
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                mWindow.DragMove();
            }
        }

        private bool GetDirection(object sender, out ResizeDirection direction)
        {
            // Placeholder for the out parameter; the value means something only when the method
            // returns true.
            direction = ResizeDirection.Left;
            FrameworkElement element = sender as FrameworkElement;
            return element != null && element.Name != null && sDirections.TryGetValue(element.Name, out direction);
        }
    }
}
