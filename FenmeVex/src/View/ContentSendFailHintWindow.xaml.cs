/*
 * Hint shown when sending shared content fails. Its close button asks the shared UI state to close
 * it, and dragging the title bar moves it.
 */
using System.Windows;
using System.Windows.Input;

namespace FenmeVex.View
{
    /// <summary>
    /// 内容共享发送失败提示
    /// </summary>
    public partial class ContentSendFailHintWindow : Window
    {
        public ContentSendFailHintWindow()
        {
            InitializeComponent();
        }

        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().CloseContentSendFailHintWindow();
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // Only a held left button starts a drag.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
