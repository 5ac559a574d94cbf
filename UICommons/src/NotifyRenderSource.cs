/*
 * A Grid placed inside a layout cell that shows a background image, a round head image, a title
 * line and a notice line. Its children are built lazily on the first UpdateNotifyInfo call. While
 * it is attached, it subscribes to the parent cell's SizeChanged and resizes the head image and
 * fonts by the cell's width. The visual parent is cast to OLayoutCell, so attaching it to any
 * other element throws InvalidCastException.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;

namespace UICommons
{
    internal sealed class NotifyRenderSource:Grid
    {
        private TextBlock mTitleTB = null;
        private TextBlock mNotifyTB = null;
        private ImageBrush mImgBrush = new ImageBrush();
        private Ellipse mRoundImageEllipse = null;
        private OLayoutCell mParentCell = null;
        public NotifyRenderSource(OLayoutCell cell)
        {
            mParentCell = cell;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
        }

        public void UpdateNotifyInfo(string title, string notify, BitmapImage RoundImge = null)
        {
            // Init runs once; later calls only refresh the text and the image.
            if (Children==null||Children.Count==0)
            {
                Init();
            }
            // After Init, mImgBrush is the ellipse's brush (Init replaces it), so this refreshes
            // the head image and leaves the Grid's background brush alone.
            mImgBrush.ImageSource = mParentCell.RoundHeadImage;

            mTitleTB.Text = title;
            // A null or empty title is collapsed so it takes no space in the stack.
            mTitleTB.Visibility = string.IsNullOrEmpty(title) ? Visibility.Collapsed : Visibility.Visible;
            mNotifyTB.Text = notify;
            mNotifyTB.Visibility = string.IsNullOrEmpty(notify) ? Visibility.Collapsed : Visibility.Visible;
            // Reapplies sizing for the current width; the handler ignores its arguments, so a null
            // event argument is fine.
            OnParentVideoCellSizeChanged(Parent, null);
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            // Removing a newly created delegate works because delegate equality compares target
            // and method, so the old subscription is really dropped.
            if (oldParent != null)
            {
                ((OLayoutCell)oldParent).SizeChanged -= new SizeChangedEventHandler(OnParentVideoCellSizeChanged);
            }
            if (Parent != null)
            {
                ((OLayoutCell)Parent).SizeChanged += new SizeChangedEventHandler(OnParentVideoCellSizeChanged);
            }
            base.OnVisualParentChanged(oldParent);
        }

        private void OnParentVideoCellSizeChanged(object sender, SizeChangedEventArgs e)
        {
            FrameworkElement parentFE = Parent as FrameworkElement;
            // Before Init the ellipse is null, so size changes are ignored until the first
            // UpdateNotifyInfo call.
            if (parentFE != null && mRoundImageEllipse != null)
            {
                double max = parentFE.ActualWidth;
                double min = parentFE.ActualHeight;
                // Only the width picks the band: for example, 600 gives a 72px image with 16/12
                // fonts, and 420 or less hides the image by giving it zero size.
                if (max <= 420)
                {
                    mRoundImageEllipse.Width = 0;
                    mRoundImageEllipse.Height = 0;
                    mTitleTB.FontSize =16;
                    mNotifyTB.FontSize = 12;
                }
                else if (max <=900)
                {
                    mRoundImageEllipse.Width = 72;
                    mRoundImageEllipse.Height = 72;
                    mTitleTB.FontSize = 16;
                    mNotifyTB.FontSize = 12;
                }
                else
                {
                    mRoundImageEllipse.Width = 104;
                    mRoundImageEllipse.Height = 104;
                    mTitleTB.FontSize = 22;
                    mNotifyTB.FontSize = 18;
                }
            }
        }

        private void Init()
        {
            // The first brush becomes the Grid background with the shared cell background image.
            mImgBrush.ImageSource = OLayoutCell.LayoutCellBgImage;
            Background = mImgBrush;

            StackPanel sPanel = new StackPanel();
            sPanel.Margin = new Thickness(5, 5, 5, 5);
            sPanel.Orientation = Orientation.Vertical;
            sPanel.HorizontalAlignment = HorizontalAlignment.Center;
            sPanel.VerticalAlignment = VerticalAlignment.Center;

            // A separate brush is made for the ellipse so the head image does not replace the
            // background.
            mImgBrush = new ImageBrush();
            mImgBrush.ImageSource = mParentCell.RoundHeadImage;
            mRoundImageEllipse = new Ellipse();
            // A 1x1 placeholder until the size handler sets the real size.
            mRoundImageEllipse.Height = 1;
            mRoundImageEllipse.Width = 1;
            mRoundImageEllipse.Fill = mImgBrush;
            sPanel.Children.Add(mRoundImageEllipse);

            mTitleTB = new TextBlock();
            mTitleTB.TextTrimming = TextTrimming.CharacterEllipsis;
            mTitleTB.Foreground = new SolidColorBrush(Colors.White);
            mTitleTB.HorizontalAlignment = HorizontalAlignment.Center;
            mTitleTB.Opacity = 0.9;
            mTitleTB.Text = string.Empty;
            mTitleTB.Margin = new Thickness(10, 10, 10, 0);
            sPanel.Children.Add(mTitleTB);

            mNotifyTB = new TextBlock();
            mNotifyTB.Margin = new Thickness(10, 10, 10, 0);
            mNotifyTB.TextTrimming = TextTrimming.CharacterEllipsis;
            mNotifyTB.Opacity = 0.7;
            mNotifyTB.Foreground = new SolidColorBrush(Colors.White);
            mNotifyTB.HorizontalAlignment = HorizontalAlignment.Center;
            mNotifyTB.Text = string.Empty;
            sPanel.Children.Add(mNotifyTB);

            Children.Add(sPanel);
        }
    }
}
