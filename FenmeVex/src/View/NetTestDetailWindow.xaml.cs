/*
 * Shows network test details bound to the shared NetTestData instance, with a draggable custom
 * title bar and a close button.
 */
using FenmeVex.View.Utils;
using FenmeVex.ViewModel;
using System;
using System.Windows;
using System.Windows.Input;

namespace FenmeVex.View
{
    public partial class NetTestDetailWindow : Window
    {
        public NetTestDetailWindow()
        {
            InitializeComponent();

            this.DataContext = NetTestData.GetInstance();

            // Height is a 250 base plus 32 per result row, so 3 results give 346. It is set once
            // here, so rows added later do not resize the window.
            this.Height = (250 + (NetTestData.GetInstance().NetTestResultCount * 32));
        }

        #region Title bar events
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        #endregion

        #region system bar events handlre
        private void Window_Closed(object sender, EventArgs e)
        {
            Close();
        }

        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
    }
}
