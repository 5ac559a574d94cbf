/*
 * Shows a modal dialog with a title, a message and two buttons, and returns how it was dismissed.
 * Each static Show call builds a new window and fills its text blocks. It then blocks in
 * ShowDialog until a handler sets Result and closes the window, and reads Result from the closed
 * instance. The title-bar close button and the Cancel button both give Cancel, the confirm button
 * gives OK, and closing it any other way leaves None.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace FenmeVex.View
{
    /// <summary>
    /// CustomMessagebox.xaml 的交互逻辑
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        internal MessageBoxResult Result
        { 
            get
            {
                return mResult;
            }
            set
            {
                mResult = value;
            }
        }
        /// <summary>
        /// Starts as None, so a dialog closed without any of the button handlers still reports
        /// None.
        /// </summary>
        private MessageBoxResult mResult = MessageBoxResult.None;

        /// <summary>
        /// Holds the most recent dialog; each Show call replaces it with a new instance.
        /// </summary>
        private static CustomMessageBox mDialog = null;

        private CustomMessageBox()
        {
            InitializeComponent();
        }

        public static MessageBoxResult Show(String title, String message)
        {
            MessageBoxResult res = MessageBoxResult.None;
            mDialog = new CustomMessageBox();
            mDialog.title.Text = title;
            mDialog.message.Text = message;
            mDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog blocks until Close runs, so Result is read only after a handler has had
            // the chance to set it.
            mDialog.ShowDialog();
            res = mDialog.Result;
            return res;
        } 

        public static MessageBoxResult Show(String title, String message, Window parent)
        {
            MessageBoxResult res = MessageBoxResult.None;
            mDialog = new CustomMessageBox();
            mDialog.title.Text = title;
            mDialog.message.Text = message;
            // Setting Owner gives CenterOwner a parent window to centre the dialog over.
            mDialog.Owner = parent;
            mDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            mDialog.ShowDialog();
            res = mDialog.Result;
            return res;
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }

        }

        #region Title bar events
        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            Close();
        }
        #endregion

        #region For Button binding
        private void Yes_Button_Click(object sender, RoutedEventArgs e)
        {
            // Reports OK rather than Yes, so callers test for OK to detect confirmation.
            Result = MessageBoxResult.OK;
            this.Close();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            this.Close();
        }

        
        #endregion
    }
}
