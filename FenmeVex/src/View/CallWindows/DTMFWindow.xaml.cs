/*
 * Dial-pad window that sends DTMF digits into the active call. Each button's Tag picks one keypad
 * character, which is appended to the `input` label and passed to the service's `dialDtmf`
 * together with the active call session index and the active layout's remote ID. Closing the
 * window, by its close handler or by the Closed event, tells AppUIState to release the dial pad
 * and re-enable the call window.
 */
using log4net;
using FenmeVex.ViewModel;
using System;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Input;
using WinXYSDK;

namespace FenmeVex.View.CallWindows
{
    /// <summary>
    /// DTMFWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DTMFWindow : Window
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Name);
        private string mAllContent;
        public DTMFWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marks Back, Return, Enter and Space as handled in the preview phase, so they never reach
        /// controls in the window; in WPF, Space or Enter on a focused button would otherwise click
        /// it again.
        /// </summary>
        private void DTMFWindow_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back || e.Key == Key.Return || e.Key == Key.Enter || e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Expects every keypad button's Tag to be a string holding one of the twelve keypad
            // characters.
            string key = (string)(sender as System.Windows.Controls.Button).Tag;
            string result = string.Empty;

            // Each known tag maps to the same character. Any other tag leaves `result` empty, so
            // the display only gets trimmed and an empty string is still passed to `dialDtmf`.
            switch (key)
            {
                case "1":
                    result = "1";
                    break;
                case "2":
                    result = "2";
                    break;
                case "3":
                    result = "3";
                    break;
                case "4":
                    result = "4";
                    break;
                case "5":
                    result = "5";
                    break;
                case "6":
                    result = "6";
                    break;
                case "7":
                    result = "7";
                    break;
                case "8":
                    result = "8";
                    break;
                case "9":
                    result = "9";
                    break;
                case "0":
                    result = "0";
                    break;
                case "*":
                    result = "*";
                    break;
                case "#":
                    result = "#";
                    break;
                default:
                    break;
            }

            // Rebuilds the display from the trimmed current text plus the new character. The label
            // holds a StringBuilder object, and the lines below read it back through ToString.
            input.Content = (new StringBuilder(input.Content.ToString().Trim()).Append(result));

            // Once the text exceeds 14 characters, only the last 11 are kept behind "...". For
            // example, "123456789012345" (15 characters) becomes "...56789012345" (14). The next
            // press gives 15 characters again, so it is cut again.
            if (input.Content.ToString().Length > 14)
            {
                input.Content = "..." + input.Content.ToString().Substring(input.Content.ToString().Length - 11);
            }

            // The digit is still shown when there is no active call, but nothing is sent; the
            // missing session or layout is only logged.
            if (DataManager.GetInstance().ActiveCallSession == null || DataManager.GetInstance().ActiveLayoutInfo == null)
            {
                log.Info($"error =========  ActiveCallSession : {DataManager.GetInstance().ActiveCallSession},ActiveLayoutInfo = {DataManager.GetInstance().ActiveLayoutInfo}");
                return;
            }

            if (DataManager.GetInstance().ActiveCallSession != null)
            {
                // mCallIndex selects the call and remoteID selects the far-end participant that
                // receives the tone.
                VellaLix.Service.GalvelioServiceFactory.getGalvelioService().dialDtmf(DataManager.GetInstance().ActiveCallSession.mCallIndex, DataManager.GetInstance().ActiveLayoutInfo.remoteID, result);
            }


        }

        /// <summary>
        /// Runs the same pair of AppUIState calls as DTMFWindow_OnClosed, so both ways of closing
        /// leave the call window enabled again.
        /// </summary>
        private void windows_close(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().CloseDTMFWindow();
            AppUIState.getIntance().SetCallWindowEnableStatus(true);
        }

        private void DTMFWindow_OnClosed(object sender, EventArgs e)
        {
            AppUIState.getIntance().CloseDTMFWindow();
            AppUIState.getIntance().SetCallWindowEnableStatus(true);
        }
        /// <summary>
        /// Lets the user drag the window with the left mouse button from any element that routes
        /// the press to this handler.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
