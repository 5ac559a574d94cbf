/*
 * Hosts a WebBrowser in a separate borderless window that is kept over a framework element of
 * another window. The constructor hooks the target's size, layout and visibility events, and the
 * first Show hooks the host window's move and state events. Each of these handlers calls
 * UpdatePosition, which copies the target's screen position and size onto this window. The
 * browser's navigation and load events are passed on through the two public events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace FenmeVex.View
{
    /// <summary>
    /// 承载WebBrowser的无边框窗口，盖在宿主窗口的某个元素(placementTarget)上，
    /// 随该元素移动、改变大小，随宿主窗口显示和隐藏
    /// </summary>
    public class WebBrowserOverlay : Window
    {
        public delegate void delegateBtnClicked(NavigatingCancelEventArgs e);
        public delegate void delegateWbLoadCompleted(NavigationEventArgs e);

        public event delegateBtnClicked DelegateNavigating;
        public event delegateWbLoadCompleted DelegateWbLoadCompleted;

        public WebBrowser _wb;

        private FrameworkElement mPlacementTarget;
        private string mUrl = string.Empty;

        public WebBrowserOverlay(FrameworkElement placementTarget)
        {
            mPlacementTarget = placementTarget;

            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = false;

            _wb = new WebBrowser();
            // Raised before each navigation with the original args, so a handler that sets Cancel
            // on them stops the navigation.
            _wb.Navigating += (object sender, NavigatingCancelEventArgs e) =>
            {
                if (DelegateNavigating != null)
                {
                    DelegateNavigating(e);
                }
            };
            _wb.LoadCompleted += (object sender, NavigationEventArgs e) =>
            {
                if (DelegateWbLoadCompleted != null)
                {
                    DelegateWbLoadCompleted(e);
                }
            };
            Content = _wb;

            mPlacementTarget.SizeChanged += delegate { UpdatePosition(); };
            // LayoutUpdated fires after every layout pass, so this runs often; UpdatePosition
            // returns early while either window is hidden.
            mPlacementTarget.LayoutUpdated += delegate { UpdatePosition(); };
            mPlacementTarget.IsVisibleChanged += delegate
            {
                // The overlay is only hidden here; when the target becomes visible again the
                // overlay stays hidden until Show is called.
                if (!mPlacementTarget.IsVisible)
                {
                    Hide();
                }
            };
        }

        /// <summary>
        /// 设置后即打开该地址
        /// </summary>
        public string Url
        {
            get { return mUrl; }
            set
            {
                mUrl = value;
                // Null or empty values are stored without navigating.
                if (!string.IsNullOrEmpty(mUrl))
                {
                    _wb.Navigate(mUrl);
                }
            }
        }

        public new void Show()
        {
            Window owner = Window.GetWindow(mPlacementTarget);
            if (owner == null)
            {
                return;
            }
            // The host's move and state handlers are attached only on the first Show, while Owner
            // is still null, so repeated calls add no duplicates.
            if (Owner == null)
            {
                Owner = owner;
                owner.LocationChanged += delegate { UpdatePosition(); };
                owner.StateChanged += delegate { UpdatePosition(); };
            }
            if (!owner.IsVisible)
            {
                // 宿主窗口显示后再显示
                DependencyPropertyChangedEventHandler handler = null;
                // One-shot handler: once the host becomes visible it removes itself and runs Show
                // again, which then gets past the visibility check.
                handler = (object sender, DependencyPropertyChangedEventArgs e) =>
                {
                    if (owner.IsVisible)
                    {
                        owner.IsVisibleChanged -= handler;
                        Show();
                    }
                };
                owner.IsVisibleChanged += handler;
                return;
            }
            base.Show();
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            if (!IsVisible || !mPlacementTarget.IsVisible)
            {
                return;
            }
            PresentationSource source = PresentationSource.FromVisual(mPlacementTarget);
            if (source == null || source.CompositionTarget == null)
            {
                return;
            }
            // Screen point of the target's top-left corner, converted from device pixels to DIPs,
            // the unit of Left and Top.
            Point pos = source.CompositionTarget.TransformFromDevice.Transform(mPlacementTarget.PointToScreen(new Point(0, 0)));
            Left = pos.X;
            Top = pos.Y;
            Width = mPlacementTarget.ActualWidth;
            Height = mPlacementTarget.ActualHeight;
        }
    }
}
