/*
 * Keeps a borderless, non-activating, taskbar-less window glued to a `FrameworkElement` inside an
 * `OWindow`. It subscribes to the element's size, visibility, load, unload and layout events, so
 * the window follows the element's position, size and visibility. A show request is remembered
 * separately from actual visibility, so the window reappears when its parent becomes visible
 * again. It does not reappear after an explicit `Hide`. Positions are worked out in screen
 * device-independent units from the parent's top-left corner, the alignments and
 * `mMargin2ParentFe`. Closing detaches every handler and unregisters from the owner.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace UICommons
{
    /// <summary>
    /// 依附于OWindow中某个元素(mParentFe)的无边框子窗口：
    /// 跟随父元素的大小、位置和可见性，按HorizontalAlignment/VerticalAlignment和mMargin2ParentFe摆放在父元素上
    /// </summary>
    public class OChildWindow : Window
    {
        /// <summary>
        /// Protected so subclasses can swap the parent; each handler calls `HookParentFe` to move
        /// subscriptions to the new element.
        /// </summary>
        protected FrameworkElement mParentFe = null;
        protected Thickness mMargin2ParentFe = new Thickness(0, 0, 0, 0);
        private OWindow mOwnerWindow = null;
        /// <summary>
        /// Element that currently carries this window's handlers; compared with `mParentFe` to
        /// detect a swap.
        /// </summary>
        private FrameworkElement mHookedFe = null;
        /// <summary>
        /// The caller's wish to show, which survives hiding caused by the parent; `IsShowing`
        /// reflects the real state.
        /// </summary>
        private bool mShowRequested = false;

        public bool IsShowing { get; private set; }

        internal bool IsClosed { get; private set; }

        public OChildWindow(string name, OWindow owner, FrameworkElement parentFe, bool defaultDisplay)
        {
            Title = name;
            mOwnerWindow = owner;
            mParentFe = parentFe;
            mShowRequested = defaultDisplay;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = false;

            if (mOwnerWindow != null)
            {
                mOwnerWindow.AddChildWindow(this);
            }
            HookParentFe();
            // Right, center and bottom placement depend on this window's own size, so a resize
            // must reposition it.
            SizeChanged += delegate { UpdatePosition(); };
        }

        #region 事件
        public virtual void OnParentFeSizeChanged(object sender, EventArgs e)
        {
            // Rehooks first in case a subclass replaced `mParentFe`.
            HookParentFe();
            if (mParentFe == null)
                return;

            // Stretch is skipped when `SizeToContent` controls that dimension. For example, a
            // 300-wide parent with margins of 10 left and 20 right gives width 270; `Math.Max`
            // stops margins larger than the parent from giving a negative size.
            if (HorizontalAlignment == HorizontalAlignment.Stretch && SizeToContent != SizeToContent.Width && SizeToContent != SizeToContent.WidthAndHeight)
            {
                Width = Math.Max(0, mParentFe.ActualWidth - mMargin2ParentFe.Left - mMargin2ParentFe.Right);
            }
            if (VerticalAlignment == VerticalAlignment.Stretch && SizeToContent != SizeToContent.Height && SizeToContent != SizeToContent.WidthAndHeight)
            {
                Height = Math.Max(0, mParentFe.ActualHeight - mMargin2ParentFe.Top - mMargin2ParentFe.Bottom);
            }
            UpdatePosition();
        }

        /// <summary>
        /// Unlike `Hide`, this keeps the show request so the window returns when the parent loads
        /// again.
        /// </summary>
        protected virtual void OnParentFeUnloaded(object sender, RoutedEventArgs args)
        {
            HideWithParent();
        }

        private void OnParentFeLoaded(object sender, RoutedEventArgs args)
        {
            if (mShowRequested)
            {
                Show();
            }
        }

        private void OnParentFeIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (mParentFe != null && mParentFe.IsVisible)
            {
                if (mShowRequested)
                {
                    Show();
                }
            }
            else
            {
                HideWithParent();
            }
        }

        private void OnHookedFeSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (IsShowing)
            {
                Show();
            }
            OnParentFeSizeChanged(sender, e);
        }

        /// <summary>
        /// `LayoutUpdated` fires for layout passes anywhere, which lets the window track moves of
        /// the parent that do not change its size. `UpdatePosition` only writes `Left`/`Top` when
        /// they differ.
        /// </summary>
        private void OnParentFeLayoutUpdated(object sender, EventArgs e)
        {
            HookParentFe();
            UpdatePosition();
        }
        #endregion

        #region 方法区
        /// <summary>
        /// 显示子窗口；父元素不可见或所属窗口尚未显示时，等父元素显示后再显示
        /// </summary>
        public new virtual void Show()
        {
            // The request is recorded before any early return, so a deferred show happens later
            // from the Loaded or IsVisibleChanged handlers.
            mShowRequested = true;
            HookParentFe();
            if (IsShowing || mParentFe == null || !mParentFe.IsVisible)
                return;

            if (Owner == null)
            {
                Window owner = mOwnerWindow != null ? mOwnerWindow : Window.GetWindow(mParentFe);
                // WPF refuses an owner window that has never been shown, so this waits until the
                // owner has a native handle.
                if (owner == null || new WindowInteropHelper(owner).Handle == IntPtr.Zero)
                    return;
                Owner = owner;
                mOwnerWindow = owner as OWindow;
                if (mOwnerWindow != null)
                {
                    mOwnerWindow.AddChildWindow(this);
                }
            }
            base.Show();
            IsShowing = true;
            // Applies stretch sizing and placement right after the window first appears.
            OnParentFeSizeChanged(mParentFe, null);
        }

        public new void Hide()
        {
            mShowRequested = false;
            HideWithParent();
        }

        /// <summary>
        /// Hides without clearing the show request; `Hide` clears it first.
        /// </summary>
        private void HideWithParent()
        {
            if (IsShowing)
            {
                base.Hide();
                IsShowing = false;
            }
        }

        /// <summary>
        /// 按对齐方式和边距把窗口放到父元素上(屏幕坐标)
        /// </summary>
        internal void UpdatePosition()
        {
            if (!IsShowing || mParentFe == null)
                return;
            PresentationSource source = PresentationSource.FromVisual(mParentFe);
            if (source == null || source.CompositionTarget == null)
                return;

            // `PointToScreen` returns device pixels, while `Left`/`Top` use device-independent
            // units, hence the conversion. For Right alignment with the parent at x 200, parent
            // width 400, window width 100 and right margin 10, left = 200 + 400 − 100 − 10 = 490;
            // Left and Stretch use the left margin.
            Point pos = source.CompositionTarget.TransformFromDevice.Transform(mParentFe.PointToScreen(new Point(0, 0)));
            double left = pos.X + mMargin2ParentFe.Left;
            double top = pos.Y + mMargin2ParentFe.Top;
            if (HorizontalAlignment == HorizontalAlignment.Right)
            {
                left = pos.X + mParentFe.ActualWidth - ActualWidth - mMargin2ParentFe.Right;
            }
            else if (HorizontalAlignment == HorizontalAlignment.Center)
            {
                left = pos.X + (mParentFe.ActualWidth - ActualWidth) / 2;
            }
            if (VerticalAlignment == VerticalAlignment.Bottom)
            {
                top = pos.Y + mParentFe.ActualHeight - ActualHeight - mMargin2ParentFe.Bottom;
            }
            else if (VerticalAlignment == VerticalAlignment.Center)
            {
                top = pos.Y + (mParentFe.ActualHeight - ActualHeight) / 2;
            }

            if (Left != left)
            {
                Left = left;
            }
            if (Top != top)
            {
                Top = top;
            }
        }

        /// <summary>
        /// 事件挂在当前的mParentFe上(子类可更换mParentFe)
        /// </summary>
        private void HookParentFe()
        {
            // Nothing changes when the parent is the same. A swap removes handlers from the old
            // element before adding them to the new one, so the old element stops driving this
            // window.
            if (mHookedFe == mParentFe)
                return;
            if (mHookedFe != null)
            {
                mHookedFe.SizeChanged -= OnHookedFeSizeChanged;
                mHookedFe.IsVisibleChanged -= OnParentFeIsVisibleChanged;
                mHookedFe.Loaded -= OnParentFeLoaded;
                mHookedFe.Unloaded -= OnParentFeUnloaded;
                mHookedFe.LayoutUpdated -= OnParentFeLayoutUpdated;
            }
            mHookedFe = mParentFe;
            if (mHookedFe != null)
            {
                mHookedFe.SizeChanged += OnHookedFeSizeChanged;
                mHookedFe.IsVisibleChanged += OnParentFeIsVisibleChanged;
                mHookedFe.Loaded += OnParentFeLoaded;
                mHookedFe.Unloaded += OnParentFeUnloaded;
                mHookedFe.LayoutUpdated += OnParentFeLayoutUpdated;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            IsShowing = false;
            IsClosed = true;
            mShowRequested = false;
            // Nulling the parent and rehooking removes all handlers, so the element no longer
            // calls into a closed window.
            mParentFe = null;
            HookParentFe();
            if (mOwnerWindow != null)
            {
                mOwnerWindow.RemoveChildWindow(this);
            }
            base.OnClosed(e);
        }
        #endregion
    }
}
