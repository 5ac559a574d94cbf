/*
 * Implements a floating toolbar window for annotation: it selects a drawing mode (pencil,
 * highlighter, eraser or mouse), picks a color from a pop-up, clears the board, and saves a
 * screenshot of the annotation window as a PNG. Every mode change goes through
 * ToggleButton_OnClick, which unchecks all four toggle buttons, checks only the one clicked and
 * reports it through ButtonClicked. Color picks come from ColorSelectWindow and are passed on
 * through ColorChanged, and CurrentColor combines the checked mode with the last picked color.
 * Showing the toolbar selects pencil, and hiding it selects mouse. During a save, bSaveProc makes
 * the hide and show pair restore the previous tool instead. The color pop-up opens on hover and is
 * closed by a half-second timer once the pointer has left both it and the color button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace FenmeVex.View
{
    /// <summary>
    /// 선, 색상선택, 지우개, 화이트보든 지우기, 저장 기능 클래스
    /// </summary>
    public partial class AnnotationToolbar : Window
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(AnnotationToolbar).Name);

        /// <summary>
        /// ButtonClicked carries the CommandType of a mode button or the clear button. ColorChanged
        /// re-raises the pop-up's ColorEventArgs, but only while pencil or highlighter is checked.
        /// </summary>
        public event EventHandler<ButtonClickEventArgs> ButtonClicked;
        public event EventHandler<ColorEventArgs> ColorChanged;

        /// <summary>
        /// Ticks every 500 ms, but only while the color pop-up is visible, because
        /// mColorSelectWindow_IsVisibleChanged starts and stops it.
        /// </summary>
        private DispatcherTimer mHideColorSelectWindowTimer;

        /// <summary>
        /// Pencil gives the plain color, highlighter the Light variant, and eraser always White
        /// whatever the color. For example, highlighter with Colors.Red gives LightRed. It throws
        /// when mouse mode is checked or when the stored color is not one of the four handled.
        /// </summary>
        public WhiteboardColorType CurrentColor
        {
            get
            {
                if(pencilBtn.IsChecked == true)
                {
                    if(mSelectedColor == Colors.Yellow) return WhiteboardColorType.Yellow;
                    else if(mSelectedColor == Colors.Black) return WhiteboardColorType.Black;
                    else if(mSelectedColor == Colors.Blue) return WhiteboardColorType.Blue;
                    else if(mSelectedColor == Colors.Red) return WhiteboardColorType.Red;
                    else
                    {
                        // mColorSelectWindow_ColorSelected stores any color it receives, so a
                        // color outside these four ends up here.
                        throw new Exception(string.Format("Parameter mSelectedColor = {0} has invalid value.",mSelectedColor));
                    }
                }
                else if(highlighterBtn.IsChecked == true)
                {
                    if(mSelectedColor == Colors.Yellow) return WhiteboardColorType.LightYellow;
                    else if(mSelectedColor == Colors.Black) return WhiteboardColorType.LightBlack;
                    else if(mSelectedColor == Colors.Blue) return WhiteboardColorType.LightBlue;
                    else if(mSelectedColor == Colors.Red) return WhiteboardColorType.LightRed;
                    else
                    {
                        throw new Exception(string.Format("Parameter mSelectedColor = {0} has invalid value.",mSelectedColor));
                    }
                }
                else if(eraserBtn.IsChecked == true)
                {
                    return WhiteboardColorType.White;
                }
                else
                {
                    // Reached in mouse mode or when no toggle is checked, so callers must not read
                    // CurrentColor then.
                    throw new Exception("Toggle button checked status error!");
                }
            }
        }

        /// <summary>
        /// A single pop-up instance is reused for the toolbar's lifetime; it is shown and hidden,
        /// never closed here.
        /// </summary>
        private ColorSelectWindow mColorSelectWindow = new ColorSelectWindow();
        /// <summary>
        /// Starts as blue, which is one of the cases CurrentColor handles.
        /// </summary>
        private Color mSelectedColor = Colors.Blue;
        /// <summary>
        /// Set by saveBtn_Click before it hides the toolbar. The hide then keeps the current tool,
        /// and the next show restores btnPrevious instead of pencil.
        /// </summary>
        private bool bSaveProc = false;
        /// <summary>
        /// The last sender handled by ToggleButton_OnClick, re-applied after a save.
        /// </summary>
        private ToggleButton btnPrevious = null;

        /// <summary>
        /// 생성자
        /// </summary>
        public AnnotationToolbar()
        {
            InitializeComponent();
            
            // The initial tool is pencil, chosen once the window has loaded.
            this.Loaded += new RoutedEventHandler(WhiteboardToolbar_Loaded);

            mColorSelectWindow.ColorSelected += new EventHandler<ColorEventArgs>(mColorSelectWindow_ColorSelected);
            mColorSelectWindow.IsVisibleChanged 
                += new DependencyPropertyChangedEventHandler(mColorSelectWindow_IsVisibleChanged);

            // Ties tool selection to the toolbar being shown or hidden.
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(AnnotationBoardToolbar_IsVisibleChanged);

            InitializeTimer();
        }

        /// <summary>
        /// 보이기 변경됨 이벤트 처리
        /// </summary>
        /// <param name="sender">전송자</param>
        /// <param name="e">파라메터</param>
        private void AnnotationBoardToolbar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On a hidden-to-visible change, restore the previous tool if this show ends a save,
            // and otherwise start in pencil mode.
            if (!((bool)e.OldValue) && (bool)e.NewValue)
            {
                if (bSaveProc && btnPrevious != null)
                {
                    // Cleared before re-applying, so only the first show after a save is treated
                    // as a restore.
                    bSaveProc = false;
                    ToggleButton_OnClick(btnPrevious, new RoutedEventArgs());
                }
                else
                {
                    ToggleButton_OnClick(pencilBtn, new RoutedEventArgs());
                }
            }
            else if ((bool)e.OldValue && !(bool)e.NewValue)
            {
                // On hide, switch to mouse mode. During a save this is skipped so the drawing tool
                // can be restored afterwards.
                if (!bSaveProc) ToggleButton_OnClick(mouseBtn, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// 타이머 초기화
        /// </summary>
        private void InitializeTimer()
        {
            mHideColorSelectWindowTimer = new DispatcherTimer();

            mHideColorSelectWindowTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            mHideColorSelectWindowTimer.Tick += new EventHandler(mHideColorSelectWindowTimer_Tick);
        }

        /// <summary>
        /// 색상선택창 보임 변경 이벤트 처리
        /// </summary>
        /// <param name="sender">전송자</param>
        /// <param name="e">파라메터</param>
        private void mColorSelectWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!((bool)e.OldValue) && (bool)e.NewValue)
            {
                mHideColorSelectWindowTimer.Start();
            }
            else if ((bool)e.OldValue && !(bool)e.NewValue)
            {
                mHideColorSelectWindowTimer.Stop();
            }
        }

        /// <summary>
        /// 숨김 타이머 틱 이벤트 처리
        /// </summary>
        /// <param name="sender">전송자</param>
        /// <param name="e">파라메터</param>
        private void mHideColorSelectWindowTimer_Tick(object sender, EventArgs e)
        {
            if (mColorSelectWindow.Visibility == Visibility.Visible)
            {
                // Stays open while the pointer is over either the color button or the pop-up. So
                // it can move from one to the other, and the pop-up closes within about half a
                // second after leaving both.
                if (colorBtn.IsMouseOver || mColorSelectWindow.IsMouseOver)
                {
                }
                else
                {
                    mColorSelectWindow.Hide();
                }
            }
        }

        /// <summary>
        /// 화이트보드 도구모음 로드 이벤트 처리
        /// </summary>
        /// <param name="sender">전송자</param>
        /// <param name="e">파라메터</param>
        private void WhiteboardToolbar_Loaded(object sender, RoutedEventArgs e)
        {
            // The event args are not read by ToggleButton_OnClick, so passing null is fine here.
            ToggleButton_OnClick(pencilBtn, null);
        }

        /// <summary>
        /// 색상선택 이벤트 처리
        /// </summary>
        /// <param name="sender">전송자</param>
        /// <param name="e">파라메터</param>
        private void mColorSelectWindow_ColorSelected(object sender, ColorEventArgs e)
        {
            // Stored even when it matches none of the branches below, in which case the button
            // images stay unchanged.
            mSelectedColor = e.Color;
            mColorSelectWindow.Hide();
            if (e.Color == Colors.Yellow)
            {
                // Each branch swaps both the normal and hover images of colorBtn to the pack
                // resources for the picked color.
                ImageSource imgSrc = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/AnnotationBoard/yellow.png"));
                ButtonImageDependencyObject.SetNormalImage(colorBtn, imgSrc);
                imgSrc = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/AnnotationBoard/yellow_selected.png"));
                ButtonImageDependencyObject.SetHoverImage(colorBtn, imgSrc);
            }
            else if (e.Color == Colors.Black)
            {
                ImageSource imgSrc = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/AnnotationBoard/black.png"));
                ButtonImageDependencyObject.SetNormalImage(colorBtn, imgSrc);
                imgSrc = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/AnnotationBoard/black_selected.png"));
                ButtonImageDependencyObject.SetHoverImage(colorBtn, imgSrc);
            }
            else if (e.Color == Colors.Blue)
            {
                ImageSource imgSrc = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/AnnotationBoard/blue.png"));
                ButtonImageDependencyObject.SetNormalImage(colorBtn, imgSrc);
                imgSrc = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/AnnotationBoard/blue_selected.png"));
                ButtonImageDependencyObject.SetHoverImage(colorBtn, imgSrc);
            }
            else if (e.Color == Colors.Red)
            {
                ImageSource imgSrc = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/AnnotationBoard/red.png"));
                ButtonImageDependencyObject.SetNormalImage(colorBtn, imgSrc);
                imgSrc = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/AnnotationBoard/red_selected.png"));
                ButtonImageDependencyObject.SetHoverImage(colorBtn, imgSrc);
            }
            // In eraser or mouse mode the new color is only stored, and takes effect when pencil
            // or highlighter is chosen later.
            if (ColorChanged != null && (pencilBtn.IsChecked == true || highlighterBtn.IsChecked == true))
            {
                ColorChanged(this,e);
            }
        }

        /// <summary>
        /// 닫기 버튼 클릭 이벤트 처리
        /// </summary>
        /// <param name="sender">전송자</param>
        /// <param name="e">파라메터</param>
        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Hiding triggers AnnotationBoardToolbar_IsVisibleChanged, which switches to mouse
            // mode because bSaveProc is false here.
            this.Visibility = Visibility.Hidden;
            if ((AppUIState.getIntance().CaptureContentWindow != null)) AppUIState.getIntance().CaptureContentWindow.ShowPauseButton(true);
        }

        /// <summary>
        /// 컬러 버튼 마우스 이동 입력 이벤트 처리
        /// </summary>
        /// <param name="sender">전송자</param>
        /// <param name="e">파라메터</param>
        private void colorBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // Places the pop-up 4 px below the toolbar's bottom edge and 250 px right of its left
            // edge, owned by the toolbar. Showing it starts the hide timer.
            mColorSelectWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            mColorSelectWindow.ShowInTaskbar = false;
            mColorSelectWindow.Owner = this;
            mColorSelectWindow.Top = this.Top + this.Height + 4;
            mColorSelectWindow.Left = this.Left + 250;
            mColorSelectWindow.Show();
        }

        /// <summary>
        /// 경계선 보드 마우스 이동 입력 이벤트 처리
        /// </summary>
        /// <param name="sender">전송자</param>
        /// <param name="e">파라메터</param>
        private void BoderEffect_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is only called while the left button is held down.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        
        /// <summary>
        /// 토글 버튼 클릭 이벤트 처리
        /// </summary>
        /// <param name="sender">전송자</param>
        /// <param name="e">파라메터</param>
        //아래 함수를 만들어서 넘김으로서 XAML코드의 중복을 피한다.
        private void ToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Everything is reset first so that, after the branch below, at most one button and
            // label stay highlighted.
            pencilBtn.IsChecked = false;
            highlighterBtn.IsChecked = false;
            eraserBtn.IsChecked = false;
            mouseBtn.IsChecked = false;

            pencilText.Foreground = Brushes.White;
            highlighterText.Foreground = Brushes.White;
            eraserText.Foreground = Brushes.White;
            mouseText.Foreground = Brushes.White;

            Color textColor = (Color)ColorConverter.ConvertFromString("#44b5ff");

            ToggleButton btn = sender as ToggleButton;
            // Recorded before the branch so the visibility handler can re-apply it after a save.
            btnPrevious = btn; //이전 버튼 기억
            // Exactly one branch runs for a matching button. It checks that button, highlights its
            // label in the accent color and raises the matching command.
            if (btn == pencilBtn)
            {
                pencilBtn.IsChecked = true;
                pencilText.Foreground = new SolidColorBrush(textColor);
                pencilText.Opacity = 0.9;
                RaiseButtonClickEvent(CommandType.Pencil);
            }
            else if (btn == highlighterBtn)
            {
                highlighterBtn.IsChecked = true;
                highlighterText.Opacity = 0.9;
                highlighterText.Foreground = new SolidColorBrush(textColor);
                RaiseButtonClickEvent(CommandType.Highlighter);
            }
            else if (btn == eraserBtn)
            {
                eraserBtn.IsChecked = true;
                eraserText.Opacity = 0.9;
                eraserText.Foreground = new SolidColorBrush(textColor);
                RaiseButtonClickEvent(CommandType.Eraser);
            }
            else if (btn == mouseBtn)
            {
                mouseBtn.IsChecked = true;
                mouseText.Opacity = 0.9;
                mouseText.Foreground = new SolidColorBrush(textColor);
                RaiseButtonClickEvent(CommandType.Mouse);
            }
        }

        /// <summary>
        /// 지우기 버튼 클릭 이벤트 처리
        /// </summary>
        /// <param name="sender">전송자</param>
        /// <param name="e">파라메터</param>
        private void clearBtn_Click(object sender, RoutedEventArgs e)
        {
            // Clearing raises a command but leaves the checked tool unchanged.
            RaiseButtonClickEvent(CommandType.Clear);
        }

        /// <summary>
        /// 버튼 이벤트 승격
        /// </summary>
        /// <param name="command">명령어</param>
        private void RaiseButtonClickEvent(CommandType command)
        {
            if (ButtonClicked != null)
            {
                ButtonClicked(this, new ButtonClickEventArgs(command));
            }
        }

        /// <summary>
        /// 보관 버튼 클릭 이벤트 처리
        /// </summary>
        /// <param name="sender">전송자</param>
        /// <param name="e">파라메터</param>
        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set before hiding so the hide keeps the current tool. The Visible assignment
                // later triggers the restore and clears the flag.
                bSaveProc = true;
                // The screen copy reads pixels straight from the screen, so a visible toolbar
                // overlapping the annotation window would appear in the image.
                this.Visibility = Visibility.Hidden;
                System.Windows.Forms.SaveFileDialog SaveFileDialog = new System.Windows.Forms.SaveFileDialog();
                SaveFileDialog.DefaultExt = "png";
                SaveFileDialog.Filter = "Png Files|*.png";
                System.Windows.Forms.DialogResult SaveFileDialogResult = SaveFileDialog.ShowDialog();
                if (SaveFileDialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    // Waits one second after the dialog returns so the closed dialog is off screen
                    // before the copy.
                    System.Threading.Thread.Sleep(1000);

                    System.Windows.Window mainWnd = System.Windows.Application.Current.MainWindow;
                    PresentationSource ps = PresentationSource.FromVisual(mainWnd);
                    // TransformToDevice converts device-independent units to physical pixels. For
                    // example, at M11 = 1.5 a window with Left 100 and Width 800 is copied from x
                    // = 150 with a width of 1200 pixels; the int casts truncate.
                    Matrix m = ps.CompositionTarget.TransformToDevice;
                    double dpiFactorWidth = m.M11;
                    double dpiFactorHeight = m.M22;

                    int offsetX = (int)(AppUIState.getIntance().AnnotationWindow.Left * dpiFactorWidth);
                    int offsetY = (int)(AppUIState.getIntance().AnnotationWindow.Top * dpiFactorHeight);

                    int sourceWidth = (int)(AppUIState.getIntance().AnnotationWindow.Width * dpiFactorWidth);
                    int sourceHeight = (int)(AppUIState.getIntance().AnnotationWindow.Height * dpiFactorHeight);
                    using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(sourceWidth, sourceHeight))
                    {
                        using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
                        {
                            // Copies the scaled screen rectangle of the annotation window to the
                            // bitmap's origin, then writes it to the chosen path; both objects are
                            // disposed by the using blocks.
                            g.CopyFromScreen(offsetX, offsetY, 0, 0, new System.Drawing.Size(sourceWidth, sourceHeight), System.Drawing.CopyPixelOperation.SourceCopy);
                            bitmap.Save(SaveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Png);
                        }
                    }
                }
                // Shown again whether the dialog was accepted or cancelled, which restores the
                // previous tool.
                this.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                // On any failure the toolbar is still shown again, so the previous tool is
                // restored, and the message is displayed.
                AnnotationToolbar.log.Error(ex);
                this.Visibility = Visibility.Visible;
                MessageBox.Show(this, ex.Message);
            }
        }
    }
}
