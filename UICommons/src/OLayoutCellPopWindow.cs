/*
 * Abstract base for borderless, transparent, non-activating child windows tied to a layout cell.
 * Subclasses supply their content through CreatePopWinContent. That content is kept in mContent
 * and placed into Content only when the parent element is visible, loaded (or its own parent is
 * loaded) and larger than 2x2. Otherwise Content is cleared, but the window itself is still shown.
 */
using System.Windows;
using System.Windows.Media;

namespace UICommons
{
    public abstract class OLayoutCellPopWindow : OChildWindow
    {
        #region 方法区
        /// <summary>
        /// 构建弹出窗口的内容
        /// </summary>
        protected abstract FrameworkElement CreatePopWinContent();
        #endregion

        private FrameworkElement mContent = null;
        public OLayoutCellPopWindow(string name, OLayoutCell cell, bool defaultDisplay = true)
            : base(name, Window.GetWindow(cell) as OWindow, cell, defaultDisplay)
        {
            BorderThickness = new Thickness(0, 0, 0, 0);
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            Background = Brushes.Transparent;
            AllowsTransparency = true;
            SnapsToDevicePixels = true;
            ShowActivated = false;
            CanShow = true;
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
            // Runs inside the base constructor, before any subclass constructor body, so
            // subclasses may rely only on their field initializers here.
            mContent = CreatePopWinContent();
            // Content stays empty until Show or UpdatePopWinContent finds the parent ready.
            Content = null;
        }
        #region 事件
        public bool CanShow { get; set; }
        protected override void OnParentFeUnloaded(object sender, RoutedEventArgs args)
        {
            // An unloaded parent triggers Show, which checks the conditions again and clears
            // Content if they no longer hold.
            Show();
        }
        public override void Show()
        {
            if (CanShow && mParentFe != null && mParentFe.Visibility == Visibility.Visible && (mParentFe.IsLoaded ||(mParentFe.Parent !=null && ((mParentFe.Parent as FrameworkElement).IsLoaded))) && mParentFe.ActualHeight > 2 && mParentFe.ActualWidth > 2)
            {
                // The size handler is rerun only when the content actually changes, so repeated
                // Show calls do not reposition it again.
                if (Content != mContent)
                {
                    Content = mContent;
                    OnParentFeSizeChanged(mParentFe, null);
                }
            }
            else
            {
                Content = null;
            }
            // base.Show is skipped when the window is already showing, so Show can be called
            // repeatedly.
            if (!IsShowing)
            {
                base.Show();
            }
        } 

        public void UpdatePopWinContent(FrameworkElement content)
        {
            // The content is always stored, even when it cannot be attached now, so a later Show
            // picks it up.
            mContent = content;
            if(Content!=content && CanShow && mParentFe != null && mParentFe.Visibility == Visibility.Visible && (mParentFe.IsLoaded ||(mParentFe.Parent !=null && ((mParentFe.Parent as FrameworkElement).IsLoaded))) && mParentFe.ActualHeight > 2 && mParentFe.ActualWidth > 2)
            {
                Content = content;
                OnParentFeSizeChanged(mParentFe, null);
            }
        }
        #endregion
    }
}
