/*
 * Small draggable toolbar whose only action raises ShareStoped; stopping the share is left to
 * whoever subscribes.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace FenmeVex.View
{
    /// <summary>
    /// 停止共享工具栏
    /// </summary>
    public partial class StopShareToolbar : Window
    {
        public event EventHandler ShareStoped;

        public StopShareToolbar()
        {
            InitializeComponent();
        }

        private void stopShareBtn_Click(object sender, RoutedEventArgs e)
        {
            // With no subscribers the button has no effect.
            if (ShareStoped != null)
            {
                ShareStoped(this, EventArgs.Empty);
            }
        }

        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
