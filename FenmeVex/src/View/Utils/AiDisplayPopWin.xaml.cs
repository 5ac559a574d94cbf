/*
 * Shows a borderless overlay window that places a frame image over a detected face inside a video
 * cell, with an info panel of user name and other text above the frame. Callers pass a face
 * rectangle through UpdateFaceAreaPosition and text through UpdateUserInfo. A changed rectangle
 * and every WPF layout pass both run the same handler. The handler converts the rectangle to
 * pixels of the parent cell, picks one of three panel sizes from the frame width, and moves the
 * window so the frame lands on the face. The parent cell lives in the base class field mParentFe
 * and can be swapped with ResetParentCellLayout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FenmeVex.Locator;
using FenmeVex.ViewModel;
using UICommons;
using WinXYSDK;

namespace FenmeVex.View.Utils
{
    public class AiDisplayPopWin : OLayoutCellPopWindow
    {
        /// <summary>
        /// Face rectangle in units of 1/10000 of the parent cell's size, read by the layout
        /// handler; for example, left 2500 and right 5000 in an 800-pixel-wide cell give pixels 200
        /// to 400.
        /// </summary>
        public FacePositionInfo FaceAreaPostion { get; set; }

        /// <summary>
        /// Frame image sized to the face rectangle; its width also selects the panel size tier.
        /// </summary>
        private Image mFaceArea;
        private TextBlock mUserNameInfoTB = null;
        private TextBlock mUserOtherInfoTb = null;
        /// <summary>
        /// Replaced by a new Border in CreatePopWinContent; the layout handler and UpdateUserInfo
        /// work on that one.
        /// </summary>
        private Border mBdInfo = new Border();

        // 三种尺寸的信息 
        private static ImageBrush imgbrSmall = new ImageBrush
        {
            ImageSource = Application.Current.FindResource("imgAIInfoSmall") as BitmapImage
        };
        /// <summary>
        /// Static, so each background brush is loaded once from application resources when the type
        /// is first used and is shared by every popup; a resource that isn't a BitmapImage leaves
        /// ImageSource null.
        /// </summary>
        private static ImageBrush imgbrMedium = new ImageBrush
        {
            ImageSource = Application.Current.FindResource("imgAIInfoMedium") as BitmapImage
        };
        private static ImageBrush imgbrLarge = new ImageBrush
        {
            ImageSource = Application.Current.FindResource("imgAIInfoLarge") as BitmapImage
        };

        public int pid = -1; // MCUID为负值

        /// <summary>
        /// Reset to 3 whenever user info arrives or the parent cell changes; no code in this class
        /// counts it down.
        /// </summary>
        public int expire = 3; // 超时时间3s

        /// <summary>
        /// Set once the window has closed; a closed WPF window can't be shown again, so callers can
        /// check this before reuse.
        /// </summary>
        public bool IsClosed { get; private set; }

        public AiDisplayPopWin(string name, OLayoutCell cell, bool defaultDisplay = true)
            : base(name, cell, defaultDisplay)
        {
            // Makes the popup a transparent, borderless, non-activating overlay that takes no
            // mouse input or focus, so input still reaches the video beneath; WPF accepts
            // AllowsTransparency only together with WindowStyle.None.
            this.BorderThickness = new Thickness(0, 0, 0, 0);
            this.WindowStyle = WindowStyle.None;
            this.ResizeMode = ResizeMode.NoResize;
            this.Background = Brushes.Transparent;
            // Window size follows the content, so the ActualWidth and ActualHeight used for
            // positioning come from the panel and frame sizes.
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.AllowsTransparency = true;
            this.ShowActivated = false;
            this.IsHitTestVisible = false;
            this.Focusable = false;

            // Runs the positioning after each layout pass, so size changes of the content are
            // followed.
            this.LayoutUpdated += AiDisplayPopWin_LayoutUpdated;
        }

        protected override void OnClosed(EventArgs e)
        {
            IsClosed = true;
            base.OnClosed(e);
        }

        /// <summary>
        /// Points the popup at another cell and restarts expire; the new position takes effect on
        /// the next layout pass or rectangle update.
        /// </summary>
        public void ResetParentCellLayout(OLayoutCell cell)
        {
            expire = 3;
            this.mParentFe = cell;
        }

        /// <summary>
        /// Builds the content for the base window as one vertical stack, with the info border on
        /// top and the face frame below. Because the frame sits at the bottom, the layout handler
        /// aligns the window's bottom edge with the face's bottom.
        /// </summary>
        protected override FrameworkElement CreatePopWinContent()
        {
            StackPanel root = new StackPanel
            {
                Orientation = Orientation.Vertical
            };

            // 信息块
            mBdInfo = new Border();
            mBdInfo.Opacity = 0.8d;

            // 文本包在一个stack panel里
            StackPanel txtPanel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Margin=new Thickness(0,0,0,0),
                VerticalAlignment=VerticalAlignment.Center
            };
            mUserNameInfoTB = new TextBlock()
            {
                Text = string.Empty,
                Foreground = Brushes.White,
                FontSize = 20,
                Opacity = 0.9d,
                Margin=new Thickness(0,5,0,0),
                HorizontalAlignment=HorizontalAlignment.Center,
                VerticalAlignment=VerticalAlignment.Center
            };
            txtPanel.Children.Add(mUserNameInfoTB);
            // Other info uses 0.7 of the name font size; the layout handler reapplies this ratio
            // after it changes the name size.
            mUserOtherInfoTb = new TextBlock()
            {
                Text = string.Empty,
                Foreground = Brushes.White,
                Margin=new Thickness(0,5,0,0),
                FontSize = mUserNameInfoTB.FontSize * 0.7,
                Opacity = 0.9d,
                HorizontalAlignment=HorizontalAlignment.Center,
                VerticalAlignment=VerticalAlignment.Center
            };
            txtPanel.Children.Add(mUserOtherInfoTb);
            mBdInfo.Child = txtPanel;

            // The frame starts at the bitmap's pixel size and keeps it until a face rectangle with
            // positive width and height is applied.
            BitmapImage imgb = Application.Current.FindResource("imgAIFace") as BitmapImage;
            mFaceArea = new Image
            {
                Source = imgb,
                Width = imgb.PixelWidth,
                Height = imgb.PixelHeight,
            };
            mFaceArea.Stretch = Stretch.Fill;
            mFaceArea.VerticalAlignment = VerticalAlignment.Top;
            mFaceArea.Margin = new Thickness(0, 10, 0, 0);
            mFaceArea.HorizontalAlignment = HorizontalAlignment.Center;

            root.Children.Add(mBdInfo);
            root.Children.Add(mFaceArea);
            return root;
        }

        /// <summary>
        /// Ignores null and any rectangle equal to the current one on all four sides; otherwise
        /// stores it and runs the layout handler directly, without waiting for a layout pass.
        /// </summary>
        public void UpdateFaceAreaPosition(FacePositionInfo posInfo)
        {
            if (posInfo != null)
            {
                if (this.FaceAreaPostion != null && posInfo.left == this.FaceAreaPostion.left
                    && posInfo.top == this.FaceAreaPostion.top && posInfo.right == this.FaceAreaPostion.right
                    && posInfo.bottom == this.FaceAreaPostion.bottom)
                {
                    return;
                }

                this.FaceAreaPostion = posInfo;
                AiDisplayPopWin_LayoutUpdated(this, new EventArgs());
            }
        }

        public void UpdateUserInfo(string userInfoText, string otherInfoText)
        {
            expire = 3;
            mUserNameInfoTB.Text = userInfoText;
            mUserOtherInfoTb.Text = otherInfoText;
            mUserNameInfoTB.Visibility = string.IsNullOrEmpty(userInfoText) ? Visibility.Collapsed : Visibility.Visible;
            mUserOtherInfoTb.Visibility = string.IsNullOrEmpty(otherInfoText) ? Visibility.Collapsed : Visibility.Visible;

            // The whole info border follows only the name text, so other text without a name is
            // not shown.
            mBdInfo.Visibility = string.IsNullOrEmpty(userInfoText) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Does nothing until an owner, a face rectangle and a parent cell are all set.
        /// </summary>
        void AiDisplayPopWin_LayoutUpdated(object sender, EventArgs e)
        {
            if (this.Owner != null 
                && this.FaceAreaPostion != null && this.mParentFe != null)
            {
                double left = mParentFe.ActualWidth * FaceAreaPostion.left / 10000;
                double right = mParentFe.ActualWidth * FaceAreaPostion.right / 10000;
                double top = mParentFe.ActualHeight * FaceAreaPostion.top / 10000;
                double bottom = mParentFe.ActualHeight * FaceAreaPostion.bottom / 10000;

                double faceAreaWidth = right - left;
                double faceAreaHeight = bottom - top;
                // A zero or inverted rectangle keeps the previous frame size instead of shrinking
                // it.
                if (faceAreaWidth > 0 && faceAreaHeight > 0)
                {
                    mFaceArea.Width = faceAreaWidth;
                    mFaceArea.Height = faceAreaHeight;
                }

                // 300 pixels and up gives the large 341x156 panel with a 32-point name; 200 to
                // under 300 gives the medium 182x87 panel with 18; anything smaller gives the
                // small 127x62 panel with 14. A 250-pixel frame lands in the medium tier.
                if (mFaceArea.Width >= 300)
                {
                    this.mUserNameInfoTB.FontSize = 32;
                    this.mBdInfo.Background = imgbrLarge;
                    mBdInfo.MaxWidth = 341;
                    mBdInfo.Width = 341;
                    mBdInfo.Height = 156;
                }
                else if (mFaceArea.Width >= 200)
                {
                    this.mUserNameInfoTB.FontSize = 18;
                    this.mBdInfo.Background = imgbrMedium;
                    mBdInfo.MaxWidth = 182;
                    mBdInfo.Width = 182;
                    mBdInfo.Height = 87;
                }
                else
                {
                    this.mUserNameInfoTB.FontSize = 14;
                    this.mBdInfo.Background = imgbrSmall;
                    mBdInfo.MaxWidth = 127;
                    mBdInfo.Width = 127;
                    mBdInfo.Height = 62;
                }

                mUserOtherInfoTb.FontSize = mUserNameInfoTB.FontSize * 0.7;

                // Cell origin in the owner's coordinates.
                var pOnParent = this.mParentFe.TranslatePoint(new Point(0, 0), this.Owner);
                double l = 0;
                double t = 0;
                // In a maximized call window the owner's Left and Top are not added, so the owner
                // is treated as sitting at the screen origin; the state is read from the call
                // session view model, not from Owner.
                if (ViewModelLocator.Instance.CallSessionVM.WindowState == WindowState.Maximized)
                {
                    l = pOnParent.X + right + (base.ActualWidth - faceAreaWidth) / 2;
                    t = pOnParent.Y + bottom;
                }
                else
                {
                    l = this.Owner.Left + pOnParent.X + right + (base.ActualWidth - faceAreaWidth) / 2;
                    t = this.Owner.Top + pOnParent.Y + bottom;
                }
                // Left works out to cell X + face left + face width/2 - window width/2, which
                // centres the window on the face. Top puts the window's bottom on the face's
                // bottom edge. Example: cell X 0, face from 200 to 400, window 300 wide gives l =
                // 400 + 50 = 450 and Left = 150.
                this.Left = l - base.ActualWidth;
                this.Top = t - this.ActualHeight;
            }
        }
    }
}
