/*
 * Shows one cell of a video layout grid: the cell's child is either a video element or, when there
 * is no video, a NotifyRenderSource built once per cell that shows a title and text. The name
 * label and the mute icon are drawn in two separate pop windows. Each pop window is created on
 * first use, named from the cell's Name, and created again if it has been closed. The mic-mute and
 * background images are static, built on first read, frozen and shared by every cell.
 * UpdateLocalPreview chooses between video and the notify view, then refreshes the name and the
 * mute state. Dispose closes both pop windows and detaches the child.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace UICommons
{
    /// <summary>
    /// 视频布局中的一个格子：显示视频元素，无视频时显示头像和提示；
    /// 名字和静音图标以浮层窗口(DisplayNamePopWin、MuteIconPopWin)显示在格子上
    /// </summary>
    public class OLayoutCell : Border, IDisposable
    {
        /// <summary>
        /// Built on the first read of MicMuteImage. Assigning null through the setter makes the
        /// next read build the default drawing again.
        /// </summary>
        private static ImageSource sMicMuteImage = null;
        private static ImageSource sLayoutCellBgImage = null;
        /// <summary>
        /// Used only by UpdateActiveSpeaker. Every other cell keeps a transparent border.
        /// </summary>
        private static Brush sActiveSpeakerBrush = Brushes.DodgerBlue;

        private BitmapImage mRoundHeadImage = null;
        private NotifyRenderSource mNotifyRenderSource = null;
        private DisplayNamePopWin mDisplayNamePopWin = null;
        private MuteIconPopWin mMuteIconPopWin = null;
        /// <summary>
        /// The last title and text given to UpdateNotifyInfo, kept so the RoundHeadImage setter can
        /// push them to the notify view again.
        /// </summary>
        private string mNotifyTitle = string.Empty;
        private string mNotifyText = string.Empty;

        /// <summary>
        /// 是否给当前发言人的格子画边框
        /// </summary>
        public static bool DrawActiveSpeakerBorder { get; set; }

        /// <summary>
        /// 静音图标
        /// </summary>
        public static ImageSource MicMuteImage
        {
            get
            {
                if (sMicMuteImage == null)
                {
                    DrawingGroup g = new DrawingGroup();
                    // The transparent 24x24 rectangle fixes the drawing bounds at 0..24, so the
                    // glyph keeps its place and proportions when the image is scaled. Without it,
                    // the bounds would shrink to the strokes alone.
                    g.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, 24, 24))));
                    Pen white = new Pen(Brushes.White, 2) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                    // The white outline traces a microphone capsule, a stand arc, a stem and a
                    // base. MicVolumeUC uses the same path.
                    g.Children.Add(new GeometryDrawing(null, white, Geometry.Parse("M9,5 A3,3 0 0 1 15,5 L15,11 A3,3 0 0 1 9,11 Z M6,11 A6,6 0 0 0 18,11 M12,17 L12,21 M8,21 L16,21")));
                    // A red slash from (4,3) to (20,21) is drawn over the microphone to mark it as
                    // muted.
                    g.Children.Add(new GeometryDrawing(null, new Pen(Brushes.Red, 2) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, Geometry.Parse("M4,3 L20,21")));
                    DrawingImage img = new DrawingImage(g);
                    // A frozen image cannot be changed afterwards and can be shared by all cells
                    // and used across threads.
                    img.Freeze();
                    sMicMuteImage = img;
                }
                return sMicMuteImage;
            }
            set { sMicMuteImage = value; }
        }

        /// <summary>
        /// 无视频时格子的背景
        /// </summary>
        public static ImageSource LayoutCellBgImage
        {
            get
            {
                if (sLayoutCellBgImage == null)
                {
                    // A single dark 16x9 rectangle, so the image has a 16:9 shape when it is
                    // stretched.
                    DrawingImage img = new DrawingImage(new GeometryDrawing(new SolidColorBrush(Color.FromRgb(0x1E, 0x22, 0x26)), null, new RectangleGeometry(new Rect(0, 0, 16, 9))));
                    img.Freeze();
                    sLayoutCellBgImage = img;
                }
                return sLayoutCellBgImage;
            }
            set { sLayoutCellBgImage = value; }
        }

        /// <summary>
        /// 无视频时显示的圆形头像
        /// </summary>
        public BitmapImage RoundHeadImage
        {
            get { return mRoundHeadImage; }
            set
            {
                mRoundHeadImage = value;
                // The notify view is refreshed only while it is the displayed child. While video
                // is showing, only the field is stored.
                if (mNotifyRenderSource != null && Child == mNotifyRenderSource)
                {
                    mNotifyRenderSource.UpdateNotifyInfo(mNotifyTitle, mNotifyText);
                }
            }
        }

        public OLayoutCell()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
            Background = Brushes.Black;
            // The 2-pixel border is always reserved and is transparent by default. Turning the
            // active-speaker highlight on or off therefore changes only the colour and never the
            // cell's layout size.
            BorderThickness = new Thickness(2);
            BorderBrush = Brushes.Transparent;
        }

        #region 方法区
        /// <summary>
        /// 把格子放到视频Grid的行列上
        /// </summary>
        public void UpdateCellPosition(int row, int column, int rowSpan, int columnSpan)
        {
            // These attached values take effect only when the cell's parent is a Grid.
            Grid.SetRow(this, row);
            Grid.SetColumn(this, column);
            Grid.SetRowSpan(this, rowSpan);
            Grid.SetColumnSpan(this, columnSpan);
        }

        /// <summary>
        /// 本地预览：有视频元素且视频未静音时显示视频，否则显示头像和名字
        /// </summary>
        public void UpdateLocalPreview(FrameworkElement videoElement, string displayName, bool isAudioMute, bool isVideoMute)
        {
            // A video mute wins even when an element is supplied. The notify view then shows the
            // display name as its title with empty text.
            if (isVideoMute || videoElement == null)
            {
                UpdateNotifyInfo(displayName, string.Empty);
            }
            else
            {
                UpdateVideoElement(videoElement);
            }
            // The name and mute state are refreshed in both branches, so the overlays stay in step
            // whether video or the notify view is shown.
            UpdateDisplayName(displayName);
            UpdateMuteState(isAudioMute);
        }

        /// <summary>
        /// 显示视频元素(元素若在别的容器中，先从那里取下)
        /// </summary>
        public void UpdateVideoElement(FrameworkElement videoElement)
        {
            // Passing the element that is already shown does nothing, which avoids detaching it
            // and attaching it again.
            if (Child == videoElement)
                return;
            if (videoElement != null)
            {
                // A WPF element can have only one logical parent, and setting Child while it still
                // has another parent throws. The three known container kinds are emptied first. A
                // parent of any other type is left as it is.
                if (videoElement.Parent is Decorator)
                {
                    ((Decorator)videoElement.Parent).Child = null;
                }
                else if (videoElement.Parent is Panel)
                {
                    ((Panel)videoElement.Parent).Children.Remove(videoElement);
                }
                else if (videoElement.Parent is ContentControl)
                {
                    ((ContentControl)videoElement.Parent).Content = null;
                }
            }
            // Null clears the cell. A replaced notify view stays cached in mNotifyRenderSource and
            // is reused later.
            Child = videoElement;
        }

        /// <summary>
        /// 无视频时显示头像、标题和提示
        /// </summary>
        public void UpdateNotifyInfo(string title, string notify)
        {
            mNotifyTitle = title;
            mNotifyText = notify;
            if (mNotifyRenderSource == null)
            {
                // Created once per cell and reused for every later notify update.
                mNotifyRenderSource = new NotifyRenderSource(this);
            }
            // Child is reassigned only when it differs from the notify view.
            if (Child != mNotifyRenderSource)
            {
                Child = mNotifyRenderSource;
            }
            mNotifyRenderSource.UpdateNotifyInfo(title, notify);
        }

        /// <summary>
        /// 更新格子左下角的名字
        /// </summary>
        public void UpdateDisplayName(string displayName)
        {
            // If the window is missing or was closed, a new one is created. Its name is the cell's
            // Name plus "_name", so an empty Name gives just "_name".
            if (mDisplayNamePopWin == null || mDisplayNamePopWin.IsClosed)
            {
                mDisplayNamePopWin = new DisplayNamePopWin(Name + "_name", this);
            }
            // A null or empty name sets CanShow to false. Show is still called afterwards.
            mDisplayNamePopWin.CanShow = !string.IsNullOrEmpty(displayName);
            mDisplayNamePopWin.UpdateDisplayName(displayName);
            // The font size follows the current cell width; see NameFontSize.
            mDisplayNamePopWin.UpdateFontSize(NameFontSize());
            mDisplayNamePopWin.Show();
        }

        /// <summary>
        /// 更新静音图标；未静音时显示音量(0-100)
        /// </summary>
        public void UpdateMuteState(bool isAudioMute, double volumePercent = 0)
        {
            // The mute window follows the same create-or-recreate rule as the name window, using
            // the suffix "_mute".
            if (mMuteIconPopWin == null || mMuteIconPopWin.IsClosed)
            {
                mMuteIconPopWin = new MuteIconPopWin(Name + "_mute", this);
            }
            // The mute window is always allowed to show. volumePercent defaults to 0 when the
            // caller gives no level.
            mMuteIconPopWin.CanShow = true;
            mMuteIconPopWin.UpdateMuteState(isAudioMute, volumePercent);
            mMuteIconPopWin.Show();
        }

        /// <summary>
        /// 当前发言人：DrawActiveSpeakerBorder为真时画边框
        /// </summary>
        public void UpdateActiveSpeaker(bool isActiveSpeaker)
        {
            // The highlight needs both the static switch and the flag. For example,
            // DrawActiveSpeakerBorder false with isActiveSpeaker true still gives a transparent
            // border.
            BorderBrush = (DrawActiveSpeakerBorder && isActiveSpeaker) ? sActiveSpeakerBrush : Brushes.Transparent;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Only the name window's font tracks resizing. The mute window is not touched here.
            if (mDisplayNamePopWin != null)
            {
                mDisplayNamePopWin.UpdateFontSize(NameFontSize());
            }
        }

        private double NameFontSize()
        {
            // Width thresholds: up to 420 gives 12, 421 to 900 gives 14, and wider gives 16. For
            // example, a 640-wide cell gives 14 and a 1280-wide cell gives 16.
            return ActualWidth <= 420 ? 12 : (ActualWidth <= 900 ? 14 : 16);
        }

        public virtual void Dispose()
        {
            // Only windows that are still open are closed. The fields are then nulled, so a later
            // Update call creates fresh windows.
            if (mDisplayNamePopWin != null && !mDisplayNamePopWin.IsClosed)
            {
                mDisplayNamePopWin.Close();
            }
            if (mMuteIconPopWin != null && !mMuteIconPopWin.IsClosed)
            {
                mMuteIconPopWin.Close();
            }
            mDisplayNamePopWin = null;
            mMuteIconPopWin = null;
            // Detaching the child frees the video element, so another container can take it
            // without hitting the single-parent rule.
            Child = null;
        }
        #endregion
    }
}
