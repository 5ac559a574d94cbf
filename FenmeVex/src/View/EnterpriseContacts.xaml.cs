/*
 * Enterprise contacts page whose handlers all forward to the ContactPageViewModel held in
 * DataContext, so DataContext must be that type or each cast throws. Selecting a row opens that
 * group, the back button returns to the top list, and a row's buttons start a call for that row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using log4net;
using FenmeVex.ViewModel;

namespace FenmeVex.View
{
    /// <summary>
    /// EnterpriseContacts.xaml 的交互逻辑
    /// </summary>
    public partial class EnterpriseContacts : Page
    {
        static ILog log = LogManager.GetLogger(typeof(EnterpriseContacts).Name);
        public EnterpriseContacts()
        {
            InitializeComponent();
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            ((ContactPageViewModel)this.DataContext).SeletedGroupName = string.Empty;
            ((ContactPageViewModel)this.DataContext).updateDisplayFromDevices();
        }

        private void listItem_Click(object sender, RoutedEventArgs e)
        {
            Button btnItem = sender as Button;
            // Index of the clicked row's data item; IndexOf returns -1 when the item is not in the
            // list, and that value is passed on unchanged.
            int _lvIndex = this.deviceListBox.Items.IndexOf(btnItem.DataContext);

            // Set before startCall so the call starts in call-only mode.
            AppUIState.getIntance().CallSessionMode = UICallSessionMode.CallOnly;
            ((ContactPageViewModel)this.DataContext).startCall(_lvIndex);
        }

        private void ListBoxItem_OnLoaded(object sender, RoutedEventArgs e)
        {
            ListBoxItem t = sender as ListBoxItem;
            if (t != null)
            {
            }
               
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox t = sender as ListBox;
            if (t.SelectedIndex == -1) return;

            ((ContactPageViewModel)this.DataContext).updateGroupShowList(t.SelectedIndex);
            // Clearing the selection lets the same group be chosen again; the SelectionChanged
            // this raises returns at the check above.
            t.SelectedIndex = -1;
        }

        private void Window_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            log.Info("sender " + sender.ToString() + " event " + e);
            defaultFocusElement.Focus();
        }
    }
}
