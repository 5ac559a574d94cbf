/*
 * Far-end camera control (FECC) panel for the current call. On construction, and whenever
 * updatePidDevCapability is called, detectPidFeccOri picks from AppUIState which participant to
 * steer: the chairman target, a single forced or first layout cell, a forced cell, or the largest
 * cell. GetFeccCapability then shows or enables the zoom and direction buttons from that
 * participant's capability bits. A mouse press records the key and starts a 0.8 s timer. If the
 * timer fires while the button is held, a continuous move or zoom command is sent. On release, a
 * single-step command is sent if the timer never fired, otherwise a stop command. curKey,
 * curFeccState, isPressed, mIsZoom and mIsVer are the state that the press handler, the timer tick
 * and the release handler share.
 */
using log4net;
using FenmeVex.ViewModel;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WinXYSDK;

namespace FenmeVex.View.CallWindows
{
    /// <summary>
    /// FeccOp.xaml 的交互逻辑
    /// </summary>
    public partial class FeccOpWindow : Window
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Name);
        /// <summary>
        /// Participant id passed to farEndHardwareControl. The value -1 means no target was found,
        /// and the timer tick then refuses to send.
        /// </summary>
        private int pid;
        /// <summary>
        /// Capability bitmask of the target: 0x10 zoom, 0x02 horizontal, 0x04 vertical, as tested
        /// in GetFeccCapability.
        /// </summary>
        private uint feccOri;
        private bool mIsVideoMute;
        /// <summary>
        /// Set on press for the zoom keys (5, 6) and the vertical keys (2, 4). On release they
        /// choose ZOOMSTOP or VERTICALSTOP instead of plain STOP, then both are reset.
        /// </summary>
        private bool mIsZoom;
        private bool mIsVer;
        private DispatcherTimer feccTimer;

        public FeccOpWindow()
        {
            InitializeComponent();

            // English tips need a taller window and a 110 px tips row. For languages other than
            // EN, CN and TW, neither tip's visibility is changed here, so the XAML defaults stay.
            if (FenmeVex.View.Utils.AppUtils.slanguage.Equals("EN"))
            {
                this.Height = 290;
                row_Tips.Height = new GridLength(110);
                Fecc_Tip_EN.Visibility = System.Windows.Visibility.Visible;
                Fecc_Tip_CN.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (FenmeVex.View.Utils.AppUtils.slanguage.Equals("CN") || FenmeVex.View.Utils.AppUtils.slanguage.Equals("TW"))
            {
                Fecc_Tip_EN.Visibility = System.Windows.Visibility.Hidden;
                Fecc_Tip_CN.Visibility = System.Windows.Visibility.Visible;
            }

            // 注册父窗口
            FenmeVex.View.Utils.AppUtils.registerCantMoveOutParentWindow(this);

            // Captured by the tick closure, so it keeps its value across ticks; the switch only
            // overwrites it for keys 1 to 6.
            FECCCommandMananged feccCmd = FECCCommandMananged.eFECC_STOP;
            feccTimer = new DispatcherTimer();
            // The 0.8 s interval is the threshold between a short click and a hold.
            feccTimer.Interval = TimeSpan.FromSeconds(0.8);
            feccTimer.Tick += (ssender, args) =>
            {
                if (this.pid == -1)
                {
                    log.Error("fecc timer tick has no pid!");
                    return;
                }
                log.Info("fecc timer tick pid : " + this.pid);
                // State 1 tells the release handler that a continuous command went out, so release
                // must send a stop rather than a step.
                curFeccState = 1;
                //停止timer
                feccTimer.Stop();
                // Because the timer is stopped first, the continuous command is sent once per
                // hold, and the matching stop is left to mouse up.
                switch (curKey)
                {
                    case 1:
                        feccCmd = FECCCommandMananged.eFECC_LEFT;
                        break;
                    case 2:
                        feccCmd = FECCCommandMananged.eFECC_TOP;
                        break;
                    case 3:
                        feccCmd = FECCCommandMananged.eFECC_RIGHT;
                        break;
                    case 4:
                        feccCmd = FECCCommandMananged.eFECC_BOTTOM;
                        break;
                    case 5:
                        feccCmd = FECCCommandMananged.eFECC_ZOOMIN;
                        break;
                    case 6:
                        feccCmd = FECCCommandMananged.eFECC_ZOOMOUT;
                        break;
                }
                log.Info("fecc farEndHardwareControl --->" + feccCmd + "     pid --->" + pid + "     curState--->" + curFeccState);
                VellaLix.Service.GalvelioServiceFactory.getGalvelioService().farEndHardwareControl(this.pid, feccCmd, 10);
            };
            // 检测false窗口的pid
            detectPidFeccOri();
        }

        /// <summary>
        /// fecc需要的pid和ori
        /// </summary>
        private void detectPidFeccOri()
        {
            // Re-enabled on every detection, so a later refresh can undo the disable applied in
            // the final else branch.
            content.IsEnabled = true;

            // In chairman mode the target is the layout entry whose remoteID equals ChairmanPID.
            // If there is none, pid becomes -1 and feccOri 0, so every camera button ends up
            // hidden or disabled while the panel itself stays enabled.
            if (AppUIState.getIntance().IsChairmanMode && AppUIState.getIntance().LayoutInfo != null)
            {
                // 主席席位时，遍历寻找找到被指定为主会场的那个pid

                SDKLayoutInfoManaged tmp = AppUIState.getIntance().LayoutInfo?.layoutInfos.ToList().Find((item) => item.remoteID == AppUIState.getIntance().ChairmanPID);

                if (tmp != null)
                {
                    this.pid = (int)tmp.participantId;
                    this.feccOri = tmp.feccOri;
                    this.mIsVideoMute = tmp.isVideoMute;
                }
                else
                {
                    this.pid = -1;
                    this.feccOri = 0;
                    this.mIsVideoMute = false;
                }
            }
            else if (AppUIState.getIntance().LayoutInfo != null && AppUIState.getIntance().LayoutInfo.participantsCount == 1)
            {
                // With one participant, ForceID 0 takes the forced values; otherwise the first
                // layout entry is used. If layoutInfos is empty, pid, feccOri and the mute flag
                // keep their previous values.
                if (AppUIState.getIntance().ForceID == 0)
                {
                    // 强制单一画面，取出这路画面的pid，以便后续到south进行fecc控制操作
                    this.pid = AppUIState.getIntance().ForceID;
                    this.feccOri = AppUIState.getIntance().ForceOri;
                    this.mIsVideoMute = AppUIState.getIntance().ForceLayoutIsVideoMute;
                }
                else if (AppUIState.getIntance().LayoutInfo.layoutInfos.Length > 0)
                {
                    SDKLayoutInfoManaged tmp = AppUIState.getIntance().LayoutInfo.layoutInfos[0];
                    if (tmp != null)
                    {
                        this.pid = (int)tmp.participantId;
                        this.feccOri = tmp.feccOri;
                        this.mIsVideoMute = tmp.isVideoMute;
                    }
                }
            }
            else if (AppUIState.getIntance().ForceID >= 0)
            {
                this.pid = AppUIState.getIntance().ForceID;
                this.feccOri = AppUIState.getIntance().ForceOri;
                this.mIsVideoMute = AppUIState.getIntance().ForceLayoutIsVideoMute;
            }
            else if (AppUIState.getIntance().MaxCell != 0)
            {
                this.pid = AppUIState.getIntance().MaxCell;
                this.feccOri = AppUIState.getIntance().MaxCellOri;
                this.mIsVideoMute = AppUIState.getIntance().MaxCellIsVideoMute;
            }
            else
            {
                // 主画面不开启fecc按钮功能
                this.content.IsEnabled = false;
            }
            GetFeccCapability(feccOri);
        }

        /// <summary>
        /// 刷新pid设备能力值
        /// </summary>
        public void updatePidDevCapability()
        {
            detectPidFeccOri();
        }

        /// <summary>
        /// 获取fecc信号源能力值
        /// </summary>
        /// <param name="feccOri"></param>
        private void GetFeccCapability(uint feccOri)
        {
            // Everything is reset to hidden or disabled first, so capabilities of a previously
            // selected participant do not linger.
            btn_zoom_in.Visibility = Visibility.Hidden;
            btn_zoom_out.Visibility = Visibility.Hidden;
            left.IsEnabled = false;
            top.IsEnabled = false;
            right.IsEnabled = false;
            bottom.IsEnabled = false;

            // 镜头控制
            if ((feccOri & 0x10) == 0x10)
            {
                btn_zoom_in.Visibility = Visibility.Visible;
                btn_zoom_out.Visibility = Visibility.Visible;
            }
            // 摄像头水平
            if ((feccOri & 0x02) == 0x02 && !mIsVideoMute)
            {
                left.IsEnabled = true;
                right.IsEnabled = true;
            }
            // 摄像头垂直
            if ((feccOri & 0x04) == 0x04 && !mIsVideoMute)
            {
                top.IsEnabled = true;
                bottom.IsEnabled = true;
            }
        }
        /// <summary>
        /// Only asks AppUIState to close the window; re-enabling the call window happens in
        /// Window_Closed.
        /// </summary>
        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            // 关闭FECC窗口
            AppUIState.getIntance().CloseFECCWindow();
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            AppUIState.getIntance().CloseFECCWindow();
            AppUIState.getIntance().SetCallWindowEnableStatus(true);
        }
        /// <summary>
        /// Release handler; it always sends exactly one command, even for a release with no
        /// recorded press.
        /// </summary>
        private void CommonButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            //停止timer
            feccTimer.Stop();
            //发送停止命令
            FECCCommandMananged feccCmd = FECCCommandMananged.eFECC_STOP;
            isPressed = false;

            //clear bg
            clearAllBg();

            // State 0 means the button was released before the timer fired, so a single-step
            // command is sent. Example: left released after 0.3 s (curKey 1) sends
            // eFECC_LEFTRIGHT. Left held 1 s sends eFECC_LEFT from the tick, then eFECC_STOP here.
            if (curFeccState == 0)
            {
                // 短按发送非左上右下
                switch (curKey)
                {
                    case 1:
                        feccCmd = FECCCommandMananged.eFECC_LEFTRIGHT;
                        break;
                    case 2:
                        feccCmd = FECCCommandMananged.eFECC_TOPBOTTOM;
                        break;
                    case 3:
                        feccCmd = FECCCommandMananged.eFECC_RIGHTLEFT;
                        break;
                    case 4:
                        feccCmd = FECCCommandMananged.eFECC_BOTTOMTOP;
                        break;
                    case 5:
                        feccCmd = FECCCommandMananged.eFECC_ZOOMINOUT;
                        break;
                    case 6:
                        feccCmd = FECCCommandMananged.eFECC_ZOOMOUTIN;
                        break;
                }
            }
            else if (mIsZoom || mIsVer)
            {
                if (mIsZoom)
                    feccCmd = FECCCommandMananged.eFECC_ZOOMSTOP;
                if (mIsVer)
                    feccCmd = FECCCommandMananged.eFECC_VERTICALSTOP;
            }
            log.Info("fecc mouseleftbutton up ------    pid----->" + pid + "    curKey--->" + curKey + "    curFeccstate--->" + curFeccState + "    fecccmd--->" + feccCmd);

            this.mIsZoom = false;
            this.mIsVer = false;
            // Returning to -1 means a later mouse up without a press falls through both branches
            // and sends plain eFECC_STOP.
            curKey = -1;
            curFeccState = -1;
            VellaLix.Service.GalvelioServiceFactory.getGalvelioService().farEndHardwareControl(this.pid, feccCmd, 10);
        }
        /// <summary>
        /// 1 left, 2 top, 3 right, 4 bottom, 5 zoom in, 6 zoom out, -1 none, matching the button
        /// Tags.
        /// </summary>
        private int curKey = -1;
        //0 -》press , 1 -》pressed
        private int curFeccState = -1;
        private bool isPressed = false;

        private void CommonButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button item = sender as Button;
            //连续快速点击只有一次生效；
            if (feccTimer.IsEnabled && isPressed)
            {
                return;
            }
            //若timer没有开启，表示第一次点击
            feccTimer.Start();
            isPressed = true;
            curFeccState = 0;

            clearAllBg();

            // Only the four direction keys have a highlight image; keys 2 and 4 also flag a
            // vertical move and keys 5 and 6 a zoom.
            switch (item.Tag.ToString())
            {
                case "1":
                    curKey = 1;
                    bg_left.Visibility = Visibility.Visible;
                    break;
                case "2":
                    curKey = 2;
                    bg_top.Visibility = Visibility.Visible;
                    mIsVer = true;
                    break;
                case "3":
                    curKey = 3;
                    bg_right.Visibility = Visibility.Visible;
                    break;
                case "4":
                    curKey = 4;
                    bg_down.Visibility = Visibility.Visible;
                    mIsVer = true;
                    break;
                case "5":
                    curKey = 5;
                    mIsZoom = true;
                    break;
                case "6":
                    curKey = 6;
                    mIsZoom = true;
                    break;
            }
        }

        /// <summary>
        /// Hides all four direction highlights; called on both press and release so only the
        /// current key is lit.
        /// </summary>
        private void clearAllBg()
        {
            bg_down.Visibility = Visibility.Hidden;
            bg_left.Visibility = Visibility.Hidden;
            bg_right.Visibility = Visibility.Hidden;
            bg_top.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Writes the current position to AppUIState on every move.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            AppUIState.getIntance().FECC_gobal_Left = this.Left;
            AppUIState.getIntance().FECC_gobal_Top = this.Top;
        }
    }
}
