/*
 * Confirmation dialog for stopping media file sharing. The Break button stops playback through the
 * service, clears the sharing name, path and play list, then refreshes the share media window if
 * one is open. The other buttons only close the dialog.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using log4net;
using FenmeVex.ViewModel;
using WinXYSDK;
using VellaLix.Service;
using VellaLix.Utils.Common;
using FenmeVex.View.CallWindows;

namespace FenmeVex.View.PopupWindows
{
    /// <summary>
    /// DeleteAll.xaml 的交互逻辑
    /// </summary>
    public partial class DeleteAll : Window
    {
        public DeleteAll()
        {
            InitializeComponent();
        }

        private void Break_Button_Click(object sender, RoutedEventArgs e)
        {
            GalvelioServiceFactory.getGalvelioService().mediaFileStop();
            AppUIState.getIntance().MediaSharingFileName = "";
            AppUIState.getIntance().MediaSharingFilePath = "";
            DataManager.GetInstance().MediaFilePlayList.Clear();
            // Runs after the state is cleared so the share window shows the emptied title and
            // count; it is skipped when no share window exists.
            AppUIState.getIntance().ShareMediaWindow?.SetTitleName();
            AppUIState.getIntance().ShareMediaWindow?.updateMediaNumbers();

            this.Close();
        }

        private void Continue_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// DragMove is only valid while the left button is down, hence the check on each mouse
        /// move.
        /// </summary>
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Close();
        }
    }
}
