/*
 * A cell popup that shows either a mute icon or a microphone volume control, switched by
 * UpdateMuteState through the base UpdatePopWinContent. Its size steps up with the smaller side of
 * the parent element.
 */
using System.Windows;
using System;
using System.Windows.Controls;
using FenmeVex.Controls.UserControl;

namespace UICommons
{
    /// <summary>
    /// 静音图标的浮层窗口
    /// </summary>
    internal sealed class MuteIconPopWin:OLayoutCellPopWindow
    {
        /// <summary>
        /// Both contents are created once and swapped in and out instead of being rebuilt; field
        /// initializers run before the base constructor, so img already exists when
        /// CreatePopWinContent is called from there.
        /// </summary>
        private Image img = new Image();
        private MicVolumeUC micVolumeUC = new MicVolumeUC();

        public MuteIconPopWin(string name, OLayoutCell cell)
            : base(name,cell)
        {
            mMargin2ParentFe = new Thickness(10, 10, 10, 10);
            Focusable = false;
            IsEnabled = false;
            CanShow = false;
        }


        protected override FrameworkElement CreatePopWinContent()
        {
            img.Source = OLayoutCell.MicMuteImage;
            MaxHeight = 60;
            MaxWidth = 60;
            return img;
        }

        public override void OnParentFeSizeChanged(object sender, EventArgs e)
        {
            if (mParentFe == null)
                return;
           
            double max = mParentFe.ActualWidth;
            double min = mParentFe.ActualHeight;
            // temp is the smaller side of the parent; for example, 800x300 gives 300, which falls
            // in the second band and yields 30x30.
            double temp = max > min ? min : max;
            if (temp <= 180)
            {
                Width = 25;
                Height = 25;
            }
            else if (temp <= 360)
            {
                Width = 30;
                Height = 30;
            }
            else
            {
                Width = 37.5;
                Height = 37.5;
            }

            // The size is set first so the base handler works with the new Width and Height.
            base.OnParentFeSizeChanged( sender,  e);
        }

        public override void Show()
        {
            base.Show();
        }

        /// <summary>
        /// The base only attaches the new content when the parent is visible, loaded and larger
        /// than 2x2; otherwise it is stored and attached on the next Show.
        /// </summary>
        public void UpdateMuteState(bool isAudioMute, double volumePersent = 0)
        {
            if (isAudioMute)
            {
                UpdatePopWinContent(img);
            }
            else
            {
                UpdatePopWinContent(micVolumeUC);
                micVolumeUC.UpdateVolumeValue(volumePersent);
            }
        }
    }
}
