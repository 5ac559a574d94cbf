/*
 * Extends `TextBlock` so the user can drag-select text with the mouse and copy it with Ctrl+C or
 * the context menu. The selection is held as two text positions: mouse down sets both, mouse move
 * extends the end while the mouse is captured, and mouse up releases capture. A private adorner
 * paints a translucent highlight over each selected character, and the text itself is never
 * changed. Losing keyboard focus clears the selection, unless the focus moved to this control's
 * own context menu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace UICommons.CustomControl
{
    /// <summary>
    /// 可用鼠标选中文字并复制(Ctrl+C或右键菜单)的TextBlock；选中区域用装饰层画出，不改动文字本身
    /// </summary>
    public class SelectableTextBlock : TextBlock
    {
        /// <summary>
        /// Anchor of the selection; it may lie after `mSelectEnd` when the user drags backwards.
        /// </summary>
        private TextPointer mSelectStart = null;
        private TextPointer mSelectEnd = null;
        private SelectionAdorner mAdorner = null;

        static SelectableTextBlock()
        {
            // `TextBlock` is not focusable by default. Making it focusable lets `Focus()` succeed,
            // so Ctrl+C reaches this control's command binding.
            FocusableProperty.OverrideMetadata(typeof(SelectableTextBlock), new FrameworkPropertyMetadata(true));
        }

        public SelectableTextBlock()
        {
            Cursor = Cursors.IBeam;
            // `OnCanCopy` disables Copy, including the menu item, while nothing is selected.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, OnCopy, OnCanCopy));
            ContextMenu menu = new ContextMenu();
            // `CommandTarget` routes the menu's Copy to this block rather than to whatever element
            // has focus.
            menu.Items.Add(new MenuItem { Command = ApplicationCommands.Copy, CommandTarget = this });
            ContextMenu = menu;
        }

        public string SelectedText
        {
            get
            {
                // Empty rather than null when no selection exists, so callers and `OnCanCopy` can
                // test it directly.
                if (mSelectStart == null || mSelectEnd == null)
                    return string.Empty;
                return new TextRange(mSelectStart, mSelectEnd).Text;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Focus();
            // Snapping to text gives the nearest character position even between glyphs; the
            // result is null when no position can be found, and then capture is skipped.
            mSelectStart = GetPositionFromPoint(e.GetPosition(this), true);
            mSelectEnd = mSelectStart;
            if (mSelectStart != null)
            {
                // Capture keeps `OnMouseMove` events arriving while the drag leaves the control's
                // bounds.
                CaptureMouse();
                e.Handled = true;
            }
            // Called even for a null start so a previous highlight is erased.
            UpdateAdorner();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsMouseCaptured && mSelectStart != null)
            {
                TextPointer end = GetPositionFromPoint(e.GetPosition(this), true);
                // A null position leaves the last good end in place instead of dropping the
                // selection.
                if (end != null)
                {
                    mSelectEnd = end;
                    UpdateAdorner();
                }
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Opening the context menu takes keyboard focus. Keeping the selection then lets its
            // Copy item still find text.
            if (ContextMenu == null || !ContextMenu.IsOpen)
            {
                mSelectStart = null;
                mSelectEnd = null;
                UpdateAdorner();
            }
        }

        private void OnCanCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !string.IsNullOrEmpty(SelectedText);
        }

        private void OnCopy(object sender, ExecutedRoutedEventArgs e)
        {
            Clipboard.SetText(SelectedText);
        }

        private void UpdateAdorner()
        {
            // The adorner is made lazily because the adorner layer exists only once the control
            // sits under an adorner decorator in a visual tree. Until then this returns, and the
            // next call tries again.
            if (mAdorner == null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                if (layer == null)
                    return;
                mAdorner = new SelectionAdorner(this);
                layer.Add(mAdorner);
            }
            mAdorner.InvalidateVisual();
        }

        /// <summary>
        /// 逐字画出选中区域的背景
        /// </summary>
        private sealed class SelectionAdorner : Adorner
        {
            /// <summary>
            /// Reads the owner's private selection fields, which a nested class may access.
            /// </summary>
            private SelectableTextBlock mOwner = null;

            public SelectionAdorner(SelectableTextBlock owner)
                : base(owner)
            {
                mOwner = owner;
                // Hit testing is off so clicks and drags fall through to the text block
                // underneath.
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext dc)
            {
                TextPointer start = mOwner.mSelectStart;
                TextPointer end = mOwner.mSelectEnd;
                // An empty selection (both ends equal) draws nothing.
                if (start == null || end == null || start.CompareTo(end) == 0)
                    return;
                // Swaps the ends so the loop always walks forward after a backward drag.
                if (start.CompareTo(end) > 0)
                {
                    TextPointer t = start;
                    start = end;
                    end = t;
                }

                // 40% opacity keeps the text readable beneath the highlight.
                Brush brush = new SolidColorBrush(SystemColors.HighlightColor) { Opacity = 0.4 };
                TextPointer p = start;
                while (p != null && p.CompareTo(end) < 0)
                {
                    TextPointer next = p.GetNextInsertionPosition(LogicalDirection.Forward);
                    if (next == null || next.CompareTo(end) > 0)
                        break;
                    Rect a = p.GetCharacterRect(LogicalDirection.Forward);
                    Rect b = next.GetCharacterRect(LogicalDirection.Backward);
                    // Each character spans from its left edge to the next position's backward
                    // edge: a.Left 10 and b.Left 17 give a 7-wide rectangle of the line's height.
                    // Pairs whose rects differ in top, as across a line wrap, or that do not move
                    // right are skipped.
                    if (b.Top == a.Top && b.Left > a.Left)
                    {
                        dc.DrawRectangle(brush, null, new Rect(a.Left, a.Top, b.Left - a.Left, a.Height));
                    }
                    p = next;
                }
            }
        }
    }
}
