/*
 * Shows meeting invitation details bound to the shared conference info and lets the user copy
 * either the invite URL alone or the whole invitation to the clipboard. Each copy reports success
 * or failure through a PopupNotify over this window. Phone and PSTN dial-in lines are hidden on
 * load and left out of the copied text unless AppUtils.s_IsPub is true, so the two checks must
 * stay in step.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VellaLix.Service;
using System.Text;
using System.Windows.Controls;
using log4net;

using VellaLix.Service.Types;
using FenmeVex.ViewModel;
using UICommons;




using log4net.Config;

using FenmeVex.View.Utils;

namespace FenmeVex.View.CallWindows
{
    /// <summary>
    /// InviteCallWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InviteCallWindow : Window
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(InviteCallWindow).Name);
        public InviteCallWindow()
        {
            InitializeComponent();
            // Bindings inside LogicGrid resolve against DataManager's SharedConfInfo, so the text
            // blocks read later by the copy handlers show whatever that object supplies.
            LogicGrid.DataContext = DataManager.GetInstance().SharedConfInfo;
            Loaded += InviteCallWindow_Loaded;
        }

        private void InviteCallWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if(!AppUtils.s_IsPub)
            {
                tbPhoneJoinMeeting.Visibility = Visibility.Collapsed;
                tbPhoneNumberLink.Visibility = Visibility.Collapsed;
                tbPstnNumber.Visibility = Visibility.Collapsed;
            }
        }

        // 移动窗口位置
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().CloseInviteCallWindow();
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // While Alt is held, WPF reports the pressed key as Key.System and puts the real key
            // in SystemKey, so both are checked to catch Alt+F4 and mark it handled.
            if ((e.Key == Key.System ? e.SystemKey : e.Key) == Key.F4 && Keyboard.Modifiers == ModifierKeys.Alt)
                e.Handled = true;
        }

        private void HandleCopyInviteUrl(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clipboard access can throw when another process holds the clipboard open, which
                // is why the call sits in a try with a failure popup.
                Clipboard.SetData(DataFormats.Text,tb_inviteurl.Text);
                PopupNotify popup = new PopupNotify();
                popup.SetParameter(Application.Current.FindResource("Copyed2Clipboard") as string, this,180);
            }
            catch (Exception ex)
            {
                log.Error("clip url to board failed ex:" + ex.Message);
                PopupNotify popup = new PopupNotify();
                popup.SetParameter(Application.Current.FindResource("Copy2ClipboardFail") as string, this,180);
            }
        }

        private void HandleCopyAllText(object sender, RoutedEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            // Builds blocks separated by blank lines: tb1, then tb2r with the invite URL, then
            // tb3r with tb4. In public mode a blank line is followed by tb5r, the phone link and
            // the PSTN number, with no trailing newline.
            sb.Append(tb1.Text).AppendLine().AppendLine();
            sb.Append(tb2r.Text).AppendLine();
            sb.Append(tb_inviteurl.Text).AppendLine().AppendLine();
            sb.Append(tb3r.Text).AppendLine();
            sb.Append(tb4.Text).AppendLine().AppendLine();
            if (AppUtils.s_IsPub)
            {
                sb.Append(tb5r.Text).AppendLine().Append(tbPhoneNumberLink.Text).AppendLine().Append(tbPstnNumber.Text);
            }
            try
            {
                Clipboard.SetData(DataFormats.UnicodeText, sb.ToString());
                PopupNotify popup = new PopupNotify();
                popup.SetParameter(Application.Current.FindResource("Copyed2Clipboard") as string, this,180);
            }
            catch (Exception ex)
            {
                log.Error("clip text to board failed ex:" + ex.Message);
                PopupNotify popup = new PopupNotify();
                popup.SetParameter(Application.Current.FindResource("Copy2ClipboardFail") as string, this,180);
            }
        }
    }
}
