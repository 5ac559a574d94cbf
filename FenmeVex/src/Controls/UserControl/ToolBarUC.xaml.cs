/*
 * Code-behind for a share toolbar with two column layouts: content-only when Tag equals the string
 * "1", and the call layout otherwise. It also controls pausing and resuming of content sharing.
 * Loading applies the layout, saves the current toolbar title and only then makes the control
 * visible. Pause and resume keep a private flag, call AppUIState to stop or start sending, and
 * write titles and brushes into ContentRecvVM or CallSessionVM. They then report the new state
 * through UpdatePauseState. Mouse entry and exit are forwarded to callbacks the owner supplies,
 * and MouseInLeft tracks whether the pointer is over bdLeft.
 */
using FenmeVex.Locator;
using FenmeVex.View;
using FenmeVex.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace FenmeVex.Controls.UserControl
{
    /// <summary>
    /// ToolBarUC.xaml 的交互逻辑
    /// </summary>
    public partial class ToolBarUC : System.Windows.Controls.UserControl
    {
        public delegate void Delegate_MouseEnterCB( object sender, MouseEventArgs e);
        public delegate void Delegate_MouseLeaveCB( object sender, MouseEventArgs e);
        /// <summary>
        /// Receives true after a pause and false after a resume.
        /// </summary>
        public delegate void Delegate_UpdatePauseState(bool isPaused);

        /// <summary>
        /// The logger is named after ContentSendWindow, so this toolbar's entries are filed under
        /// that window's logger name.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ContentSendWindow).Name);

        public bool MouseInLeft { get; set; }

        /// <summary>
        /// Each callback stays null until the owner assigns it, and every call site checks for
        /// null, so an unset callback just skips the notification.
        /// </summary>
        public ToolBarUC.Delegate_UpdatePauseState UpdatePauseState = null;
        public ToolBarUC.Delegate_MouseEnterCB MouseEnterCB = null;
        public ToolBarUC.Delegate_MouseLeaveCB MouseLeaveCB = null;

        /// <summary>
        /// Guards pause and resume so that repeated clicks do nothing; Reset clears it without
        /// touching sending.
        /// </summary>
        private bool isPauseShare = false;	// 是否处于暂停屏幕共享状态
        /// <summary>
        /// Title to put back on resume; it is filled from ToolBarTitle on load and from UserNumber
        /// before every share-state switch.
        /// </summary>
        private string currentNumber ="";	// 当前号码，从ViewModel获取

        /// <summary>
        /// Only the value 0 makes the share border brush follow the tip brush; -1 and any other
        /// value leave the border brush unchanged.
        /// </summary>
        public int shareCategory = -1;	//1-视频共享，0-屏幕共享

        public ToolBarUC()
        {
            InitializeComponent();
            // Made visible only at the end of UserControl_Loaded, after the layout for Tag has
            // been applied.
            this.Visibility = System.Windows.Visibility.Collapsed;
            if (AppUIState.getIntance().mAnonymousLogin)
            {
                // Anonymous logins get a zero-width column c4, which hides whatever sits in it.
                c4.Width = new GridLength(0);
            }

            // Hiding the pause button at start also gives bdLeft its rounded bottom-left corner.
            NeedPauseButton(false);
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().StopShare();
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.pop_more.IsOpen = false;
            ViewModelLocator.Instance.CallSessionVM.IsEnabled = false;
            AppUIState.getIntance().OpenDTMFBoardWindow();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.pop_more.IsOpen = false;
            ViewModelLocator.Instance.CallSessionVM.IsEnabled = false;
            AppUIState.getIntance().OpenSettingWindow();
        }


        private void CommonButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Anotation_Click(object sender, RoutedEventArgs e)
        {
            log.Info("BtnAnnotationBoard_Click");
            // Resumes a paused share before annotating; Resume returns at once when nothing is
            // paused.
            Resume();

            // Picks the monitor that holds the shared app's main window, so annotation follows the
            // screen being shared.
            System.Windows.Forms.Screen shareScreen = System.Windows.Forms.Screen.FromHandle(AppUIState.getIntance().ShareAppSelectedItem.HAppMainWnd);
            System.Drawing.Rectangle screenRect = shareScreen.Bounds;

            // If the screen differs from the last annotated one, annotation is restarted at the
            // new bounds; on the same screen the code only switches the toolbar or reopens the
            // annotation window.
            if (screenRect != ViewModel.DataManager.GetInstance().RectAnotation)
            {
                // Stored before StartAnnotation runs, then read back below to size the annotation
                // window.
                ViewModel.DataManager.GetInstance().RectAnotation = shareScreen.Bounds;
                AppUIState.getIntance().StopAnnotation();
                // Blocks the calling UI thread for 200 ms between stopping and starting
                // annotation.
                System.Threading.Thread.Sleep(200);
                AppUIState.getIntance().StartAnnotation();

                System.Drawing.Rectangle annotationRect = ViewModel.DataManager.GetInstance().RectAnotation;
                // Copies the pixel values unchanged; bounds (1920, 0, 1280, 1024) become
                // Rect(1920, 0, 1280, 1024).
                Rect rect =  new Rect(annotationRect.Left, annotationRect.Top, annotationRect.Width, annotationRect.Height);
                AppUIState.getIntance().AnnotationWindow.SetWindowSize(rect);
            }
            else
            {
                if (AppUIState.getIntance().AnnotationWindow.Visibility == System.Windows.Visibility.Visible)
                {
                    AppUIState.getIntance().AnnotationWindow.SwithToolbar();
                }
                else
                {
                    AppUIState.getIntance().StartAnnotation();
                }
            }
        }

        /*参会者*/
        public void SwitchContentOnlyLayout()
        {
            // Content-only layout: 433 px wide with fixed 10 px edge columns, and each button one
            // column further right than in SwitchCallLayout (morebtn goes from 0 to 1).
            this.Width = 433;

            c0.Width = new GridLength(10, GridUnitType.Pixel);
            c8.Width = new GridLength(10, GridUnitType.Pixel);

            Grid.SetColumn(this.morebtn,1);
            Grid.SetColumn(this.btn_anotation,2);
            // The meeting-manager button, its forbidden variant and the people-count grid share
            // one cell, as do the four record buttons below, so each group moves together.
            Grid.SetColumn(this.Gd_MeetingMgrBtn,3);
            Grid.SetColumn(this.MeetingMgrForbiddenBtn, 3);
            Grid.SetColumn(this.gr_peopleNum,3);
            this.gr_peopleNum.Width = 60;

            Grid.SetColumn(this.ContentNormalBtn,4);
            Grid.SetColumn(this.ContentForbiddenBtn,4);
            Grid.SetColumn(this.StartRecordBtn,5);
            Grid.SetColumn(this.StartRecordForbiddenBtn, 5);
            Grid.SetColumn(this.StopRecordBtn, 5);
            Grid.SetColumn(this.StopRecordForbiddenBtn, 5);

            // In this layout, columns c5 to c7 shrink to zero width and both mute buttons are
            // hidden.
            this.c5.Width = new GridLength(0, GridUnitType.Pixel);
            this.c6.Width = new GridLength(0, GridUnitType.Pixel);
            this.c7.Width = new GridLength(0, GridUnitType.Pixel);
            this.UnMute.Visibility = System.Windows.Visibility.Collapsed;
            this.Mute.Visibility = System.Windows.Visibility.Collapsed;

        }

        /*主席*/
        public void SwitchCallLayout()
        {
            // Call layout: 650 px wide. c0, c5, c6, c7 and c8 become star columns, which also
            // undoes the zero widths set by the content-only layout.
            this.Width = 650;

            c0.Width = new GridLength(1, GridUnitType.Star);
            c8.Width = new GridLength(1, GridUnitType.Star);

            this.c5.Width = new GridLength(1, GridUnitType.Star);
            this.c6.Width = new GridLength(1, GridUnitType.Star);

            this.c7.Width = new GridLength(1, GridUnitType.Star);

            Grid.SetColumn(this.morebtn, 0);
            Grid.SetColumn(this.btn_anotation, 1);
            Grid.SetColumn(this.Gd_MeetingMgrBtn, 2);
            Grid.SetColumn(this.MeetingMgrForbiddenBtn, 2);
            Grid.SetColumn(this.gr_peopleNum, 2);
            this.gr_peopleNum.Width = 40;

            Grid.SetColumn(this.ContentNormalBtn, 3);
            Grid.SetColumn(this.ContentForbiddenBtn, 3);
            Grid.SetColumn(this.StartRecordBtn, 4);
            Grid.SetColumn(this.StartRecordForbiddenBtn, 4);
            Grid.SetColumn(this.StopRecordBtn, 4);
            Grid.SetColumn(this.StopRecordForbiddenBtn, 4);
        }

        public void NeedPauseButton(bool isNeeded)
        {
            // btnPause visibility and bdLeft's corners change together: when shown the corners are
            // square, and when hidden the bottom-left corner has radius 5.
            if (isNeeded)
            {
                this.btnPause.Visibility = System.Windows.Visibility.Visible;
                this.bdLeft.CornerRadius = new CornerRadius(0, 0, 0, 0);
            }
            else
            {
                this.btnPause.Visibility = System.Windows.Visibility.Collapsed;
                this.bdLeft.CornerRadius = new CornerRadius(0, 0, 0, 5);
            }
        }

        /// <summary>
        /// Shows or hides the column where btn_anotation sits in the current layout, c2 for
        /// content-only and c1 for the call layout. Shown gives one star of width and hidden gives
        /// zero pixels.
        /// </summary>
        public void DisplayAnotation(bool b)
        {
            // Tag must be non-null because Equals is called on it. Any Tag other than the string
            // "1", the integer 1 included, selects the call layout.
            if (this.Tag.Equals("1"))
            { //内容only
                if (b)
                {
                    c2.Width = new GridLength(1, GridUnitType.Star);

                }
                else
                {
                    this.c2.Width = new System.Windows.GridLength(0, GridUnitType.Pixel);
                }
            }
            else
            { //主席
                if (b)
                {
                    c1.Width = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    this.c1.Width = new System.Windows.GridLength(0, GridUnitType.Pixel);
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The title is saved from the matching view model before any pause can overwrite it
            // with the pause tip.
            if (this.Tag.Equals("1"))
            {//内容only
                this.SwitchContentOnlyLayout();
                currentNumber = ViewModelLocator.Instance.ContentRecvVM.ToolBarTitle;
            }
            else
            {//主席
                this.SwitchCallLayout();
                currentNumber = ViewModelLocator.Instance.CallSessionVM.ToolBarTitle;
            }

            this.Visibility = System.Windows.Visibility.Visible;
        }

        public void HidePop()
        {
            if (this.pop_more.IsOpen)
            {
                this.pop_more.IsOpen = false;
            }
        }

		/// <summary>
		/// 鼠标进入border容器
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void Border_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Enter and leave both re-read bdLeft.IsMouseOver instead of relying on which event
            // fired.
            checkMouseEnterinBorder();
        }

		/// <summary>
		/// 鼠标离开border容器
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void Border_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            checkMouseEnterinBorder();
        } 

        /// <summary>
        /// 根据鼠标位置更新MouseInLeft变量
        /// </summary>
        private void checkMouseEnterinBorder()
        {
			//暂停按钮
            if (this.bdLeft.IsMouseOver)
            {
                MouseInLeft = true;
            }
            else if(!this.bdLeft.IsMouseOver) //在Window外
            {
                // The else-if test is the exact negation of the if test, so every call sets
                // MouseInLeft.
                MouseInLeft = false;
            }
        }

        #region ConferenceCallEndCappuccino中工具栏暂停/结束功能

        /// <summary>
        /// 点击暂停按钮响应函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void btnPause_Click(object sender, RoutedEventArgs e)
        {
            // Already paused: returning here keeps the sending call and the callback from
            // repeating.
            if (isPauseShare)
                return;
            // Order: the label changes to the resume text, the UI and view models switch to
            // paused, sending pauses, and the owner is told last.
            this.btnPause.Content = AppUIState.getIntance().GetStringFromResource("shareResume");
            this.isPauseShare = true;
            this.SwitchContentShareState(this.isPauseShare);

            AppUIState.getIntance().PauseContentShareSending();

            //调用主控通知状态变化
            if (this.UpdatePauseState != null)
                this.UpdatePauseState(this.isPauseShare);
        }

        /// <summary>
        /// 点击恢复按钮响应函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void btnResume_Click(object sender, RoutedEventArgs e)
        {
           Resume();
        }

        /// <summary>
        /// 恢复
        /// </summary>
        private void Resume()
        {
            // Not paused: this makes Resume a no-op for the annotation button and for repeated
            // resume clicks.
            if (!isPauseShare)
                return;
            // Unlike pausing, sending restarts before the UI switches back.
            AppUIState.getIntance().StartContentShareSending();
            this.btnPause.Content = AppUIState.getIntance().GetStringFromResource("sharePause");
            this.isPauseShare = false;
            this.SwitchContentShareState(this.isPauseShare);

            //调用主控通知状态变化
            if (this.UpdatePauseState != null)
                this.UpdatePauseState(this.isPauseShare);
        }

        /// <summary>
        /// 设置当前状态，如果是内容方提示值
        /// </summary>
        private void SetDefaultCurrentNumber()
        {
            // Re-applies the layout for Tag on every share-state change, and takes the title to
            // restore from UserNumber rather than from ToolBarTitle as loading does.
            if (this.Tag.Equals("1"))
            {//内容only
                this.SwitchContentOnlyLayout();
                currentNumber = ViewModelLocator.Instance.ContentRecvVM.UserNumber;
            }
            else
            {//主席
                this.SwitchCallLayout();
                currentNumber = ViewModelLocator.Instance.CallSessionVM.UserNumber;
            }
        }
        
        /// <summary>
        /// 切换内容方提示UI
        /// </summary>
        /// <param name="bPause">是否暂停发送</param>
        private void SwitchContentShareState(bool bPause)
		{
            // Runs first so that currentNumber holds the current UserNumber before the resume
            // branch copies it into ToolBarTitle.
            SetDefaultCurrentNumber();

            if (bPause)
            {   //暂停发送
                this.borderPause.Visibility = System.Windows.Visibility.Collapsed;
                this.borderResume.Visibility = System.Windows.Visibility.Visible;
                if (this.Tag.Equals("1"))
                {//内容only
                    // While paused, the title shows the pause tip and the tip background uses the
                    // pause brush.
                    ViewModelLocator.Instance.ContentRecvVM.ToolBarTitle = AppUIState.getIntance().GetStringFromResource("sharePauseTip");
                    ViewModelLocator.Instance.ContentRecvVM.ShareWindowTipBg = ViewModelLocator.Instance.ContentRecvVM.Brush_pause;
                    // With shareCategory 0, the share border gets the same brush as the tip
                    // background.
                    if (this.shareCategory == 0)
                        ViewModelLocator.Instance.ContentRecvVM.ContentSendBorderBrush = ViewModelLocator.Instance.ContentRecvVM.ShareWindowTipBg;
                }
                else
                {
                    ViewModelLocator.Instance.CallSessionVM.ToolBarTitle = AppUIState.getIntance().GetStringFromResource("sharePauseTip");
                    ViewModelLocator.Instance.CallSessionVM.ShareWindowTipBg = ViewModelLocator.Instance.ContentRecvVM.Brush_pause;
                    if (this.shareCategory == 0)
                        ViewModelLocator.Instance.CallSessionVM.ContentSendBorderBrush = ViewModelLocator.Instance.CallSessionVM.ShareWindowTipBg;
                }
			}
			else	//继续发送
			{
                this.borderPause.Visibility = System.Windows.Visibility.Visible;
                this.borderResume.Visibility = System.Windows.Visibility.Collapsed;
                if (this.Tag.Equals("1"))
                {//内容only
                    // A null or empty number leaves the title as it is, which after a pause is
                    // still the pause tip.
                    if (!string.IsNullOrEmpty(currentNumber))
                        ViewModelLocator.Instance.ContentRecvVM.ToolBarTitle = currentNumber;
                    // A new brush is built from the fixed color string on every resume.
                    ViewModelLocator.Instance.ContentRecvVM.ShareWindowTipBg = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2394dc"));
                    if (this.shareCategory == 0)
                        ViewModelLocator.Instance.ContentRecvVM.ContentSendBorderBrush = ViewModelLocator.Instance.ContentRecvVM.ShareWindowTipBg;
                }
                else
                {
                    if (!string.IsNullOrEmpty(currentNumber))
                        ViewModelLocator.Instance.CallSessionVM.ToolBarTitle = currentNumber;
                    ViewModelLocator.Instance.CallSessionVM.ShareWindowTipBg = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2394dc"));
                    if (this.shareCategory == 0)
                        ViewModelLocator.Instance.CallSessionVM.ContentSendBorderBrush = ViewModelLocator.Instance.CallSessionVM.ShareWindowTipBg;
                }
			}
		}

		/// <summary>
		/// 外部接口，重设为未暂停状态，用于标注开启、选择显示框和共享框
		/// </summary>
		public void Reset()
		{
            // Unlike Resume, this has no guard, does not call StartContentShareSending and does
            // not invoke UpdatePauseState; only the label, the flag and the view models change.
            this.btnPause.Content = AppUIState.getIntance().GetStringFromResource("sharePause");
            this.isPauseShare = false;
            this.SwitchContentShareState(this.isPauseShare);
		}
        #endregion

        private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (MouseEnterCB != null)
                MouseEnterCB(sender, e);
            // Left unhandled so other handlers for this event still run after the owner's
            // callback.
            e.Handled = false;
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (MouseLeaveCB != null)
                MouseLeaveCB(sender, e);
            e.Handled = false;
        }

    }
}
