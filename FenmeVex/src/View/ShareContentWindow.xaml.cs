/*
 * Picker for what to share. It binds to either the content-only or the call-session view model.
 * Both the share button and a double-click record the selected entry in the shared UI state and
 * then pass it to the view model's Action_SelectAppToShare. The native window handle is handed to
 * the view model once it exists.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using FenmeVex.Locator;
using FenmeVex.ViewModel;

namespace FenmeVex.View
{
    /// <summary>
    /// 选择共享内容：屏幕、白板、摄像头、媒体文件或应用窗口
    /// </summary>
    public partial class ShareContentWindow : Window
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ShareContentWindow).Name);

        /// <summary>
        /// 打开本窗口的父窗口："call" 或 "content"
        /// </summary>
        public string ParentWin { get; set; }

        public ShareContentWindow(bool isContentOnly)
        {
            InitializeComponent();

            if (isContentOnly)
            {
                DataContext = ViewModelLocator.Instance.ContentRecvVM;
            }
            else
            {
                DataContext = ViewModelLocator.Instance.CallSessionVM;
            }
        }

        public void SwitchEnableState(bool isEnable)
        {
            // Disables both the list and the share button together, so no second selection can be
            // made while they are off.
            appListBox.IsEnabled = isEnable;
            BtnShare.IsEnabled = isEnable;
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            //枚举应用窗口时跳过本窗口
            CommonViewModel vm = DataContext as CommonViewModel;
            // This step is skipped if the data context is not a CommonViewModel.
            if (vm != null)
            {
                vm.OnWindowHandleAvailable(new WindowInteropHelper(this).Handle);
            }
        }

        private void SelectAppToShare()
        {
            AppInfoManagedWrapped item = appListBox.SelectedItem as AppInfoManagedWrapped;
            CommonViewModel vm = DataContext as CommonViewModel;
            // With nothing selected, or with no usable view model, nothing happens.
            if (item == null || vm == null)
            {
                return;
            }
            log.Info(string.Format("SelectAppToShare ParentWin: {0}, category: {1}", ParentWin, item.category));
            // The item is stored in the shared UI state before the view model acts on it.
            AppUIState.getIntance().ShareAppSelectedItem = item;
            vm.Action_SelectAppToShare(item);
        }

        private void BtnShare_Click(object sender, RoutedEventArgs e)
        {
            SelectAppToShare();
        }

        private void appListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectAppToShare();
        }

        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().CloseShareContentWindow();
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
