/*
 * Incoming-call prompt bound to the DataManager singleton; every way of closing it ends in
 * Window_Closed, which tells AppUIState the prompt is gone and, unless Answer was pressed, drops
 * the call.
 */
using System.Windows;
using System.Windows.Input;

namespace FenmeVex.View
{
    public partial class IncomingCallWindow : Window
    {
        /// <summary>
        /// Starts true so closing by any route other than Answer, including Alt+F4 or a
        /// programmatic Close, drops the call; only AnswerCallBtn_Click clears it.
        /// </summary>
        private bool mNeedDropCall = true;

        public IncomingCallWindow()
        {
            InitializeComponent();
            this.DataContext = ViewModel.DataManager.GetInstance();
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            mNeedDropCall = true;
            Close();
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Runs first on every close path, answered or not.
            AppUIState.getIntance().CloseIncomingCallWindow();

            if (mNeedDropCall) ViewModel.DataManager.GetInstance().DropIncomingCallExecute();
        }

        /// <summary>
        /// 接受来电
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AnswerCallBtn_Click(object sender, RoutedEventArgs e)
        {
            mNeedDropCall = false;
            Close();
            ViewModel.DataManager.GetInstance().AnswerIncomingCall.Execute(null);
        }

        /// <summary>
        ///  挂断来电
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DropCallBtn_Click(object sender, RoutedEventArgs e)
        {
            mNeedDropCall = true;
            Close();
        }

    }
}
