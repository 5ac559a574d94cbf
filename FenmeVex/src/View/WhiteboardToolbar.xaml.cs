/*
 * Implements a draggable toolbar window whose three tool buttons work as one exclusive group and
 * whose colour button opens a colour-picker window on hover. Tool and clear clicks are reported
 * through ButtonClicked. A picked colour is reported through ColorChanged unless the eraser is
 * active. CurrentColor combines the active tool with the last picked colour into one
 * WhiteboardColorType, and a 500 ms timer hides the picker once the pointer has left both the
 * colour button and the picker.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace FenmeVex.View
{
    /// <summary>
    /// 白板工具栏：画笔、荧光笔、橡皮擦、清空、颜色选择
    /// </summary>
    public partial class WhiteboardToolbar : Window
    {
        public event EventHandler<ButtonClickEventArgs> ButtonClicked;
        public event EventHandler<ColorEventArgs> ColorChanged;

        private ColorSelectWindow mColorSelectWindow = new ColorSelectWindow();
        /// <summary>
        /// Starts as blue, so CurrentColor gives a blue type before any pick.
        /// </summary>
        private Color mSelectedColor = Colors.Blue;
        private DispatcherTimer mHideColorSelectWindowTimer;

        public WhiteboardColorType CurrentColor
        {
            get
            {
                // The eraser overrides any picked colour and maps to White.
                if (eraserBtn.IsChecked == true)
                {
                    return WhiteboardColorType.White;
                }

                bool isHighlighter = highlighterBtn.IsChecked == true;
                // Only yellow, black and red are matched; any other colour, blue included, falls
                // back to the blue pair, with the light variant when the highlighter is checked.
                if (mSelectedColor == Colors.Yellow) return isHighlighter ? WhiteboardColorType.LightYellow : WhiteboardColorType.Yellow;
                else if (mSelectedColor == Colors.Black) return isHighlighter ? WhiteboardColorType.LightBlack : WhiteboardColorType.Black;
                else if (mSelectedColor == Colors.Red) return isHighlighter ? WhiteboardColorType.LightRed : WhiteboardColorType.Red;
                else return isHighlighter ? WhiteboardColorType.LightBlue : WhiteboardColorType.Blue;
            }
        }

        public WhiteboardToolbar()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(WhiteboardToolbar_Loaded);
            mColorSelectWindow.ColorSelected += new EventHandler<ColorEventArgs>(mColorSelectWindow_ColorSelected);

            mHideColorSelectWindowTimer = new DispatcherTimer();
            mHideColorSelectWindowTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            mHideColorSelectWindowTimer.Tick += new EventHandler(mHideColorSelectWindowTimer_Tick);
        }

        private void WhiteboardToolbar_Loaded(object sender, RoutedEventArgs e)
        {
            // Passing the pencil button selects the pencil when the window loads and raises the
            // Pencil command once.
            ToggleButton_OnClick(pencilBtn, null);
        }

        private void mHideColorSelectWindowTimer_Tick(object sender, EventArgs e)
        {
            // Checked on each tick, so the picker stays open while the pointer is over either the
            // button or the picker, and closes within about 500 ms after the pointer leaves both.
            if (!colorBtn.IsMouseOver && !mColorSelectWindow.IsMouseOver)
            {
                mHideColorSelectWindowTimer.Stop();
                mColorSelectWindow.Hide();
            }
        }

        private void mColorSelectWindow_ColorSelected(object sender, ColorEventArgs e)
        {
            mSelectedColor = e.Color;
            colorBtn.Background = new SolidColorBrush(e.Color);
            mHideColorSelectWindowTimer.Stop();
            mColorSelectWindow.Hide();
            // While the eraser is checked the new colour is stored and shown on the button but not
            // reported; CurrentColor uses it once another tool is chosen.
            if (ColorChanged != null && eraserBtn.IsChecked != true)
            {
                ColorChanged(this, e);
            }
        }

        private void colorBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            mColorSelectWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            mColorSelectWindow.ShowInTaskbar = false;
            mColorSelectWindow.Owner = this;
            // Placed 4 DIPs below the toolbar, with its right edge aligned to the toolbar's right
            // edge.
            mColorSelectWindow.Top = this.Top + this.Height + 4;
            mColorSelectWindow.Left = this.Left + this.Width - mColorSelectWindow.Width;
            mColorSelectWindow.Show();
            mHideColorSelectWindowTimer.Start();
        }

        private void BoderEffect_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void ToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            // All three buttons are cleared first, so exactly one ends up checked.
            pencilBtn.IsChecked = false;
            highlighterBtn.IsChecked = false;
            eraserBtn.IsChecked = false;

            pencilText.Foreground = Brushes.White;
            highlighterText.Foreground = Brushes.White;
            eraserText.Foreground = Brushes.White;

            Brush checkedBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#44b5ff"));

            if (sender == highlighterBtn)
            {
                highlighterBtn.IsChecked = true;
                highlighterText.Foreground = checkedBrush;
                RaiseButtonClickEvent(CommandType.Highlighter);
            }
            else if (sender == eraserBtn)
            {
                eraserBtn.IsChecked = true;
                eraserText.Foreground = checkedBrush;
                RaiseButtonClickEvent(CommandType.Eraser);
            }
            else
            {
                // Any other sender, including the call made on Loaded, selects the pencil.
                pencilBtn.IsChecked = true;
                pencilText.Foreground = checkedBrush;
                RaiseButtonClickEvent(CommandType.Pencil);
            }
        }

        private void clearBtn_Click(object sender, RoutedEventArgs e)
        {
            RaiseButtonClickEvent(CommandType.Clear);
        }

        private void RaiseButtonClickEvent(CommandType command)
        {
            if (ButtonClicked != null)
            {
                ButtonClicked(this, new ButtonClickEventArgs(command));
            }
        }
    }
}
