/*
 * Diagnostic window for call statistics from the Galvelio service. Refresh fills a new
 * XYSDKStatisticsManaged through getStatistics and copies its text fields into the text blocks.
 * The roster field arrives base64-encoded and is decoded as UTF-8. The buttons re-read statistics,
 * ask the service to save a dump, or send a media dump mask built from the checkboxes. Closing
 * only hides the window, so a reopened instance keeps its checkbox state.
 */
using VellaLix.Module.RestAPI;
using VellaLix.Service;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using WinXYSDK;

namespace FenmeVex.View
{
    /// <summary>
    /// WindowStatistics.xaml 的交互逻辑
    /// </summary>
    public partial class WindowStatistics : Window
    {
        public WindowStatistics()
        {
            InitializeComponent();
            Refresh();
            Notes.Text = "Better to update dump flags before a call. After a call, retrieve dump files from your LOG folder";
        }

        private void Refresh()
        {
            XYSDKStatisticsManaged sta = new XYSDKStatisticsManaged();
            // getStatistics fills the object passed in rather than returning a new one.
            GalvelioServiceFactory.getGalvelioService().getStatistics(sta);

            txtblk_staDBA.Text = sta.staDBA;
            txtblk_staETC.Text = sta.staETC;
            txtblk_staARX.Text = sta.staARX;
            txtblk_staATX.Text = sta.staATX;
            txtblk_staVRX.Text = sta.staVRX;
            txtblk_staVTX.Text = sta.staVTX;
            txtblk_staCARX.Text = sta.staCARX;
            txtblk_staCATX.Text = sta.staCATX;
            txtblk_staCVRX.Text = sta.staCVRX;
            txtblk_staCVTX.Text = sta.staCVTX;

            // FromBase64String throws on a null or malformed roster string. That exception escapes
            // Refresh, and during construction it stops the window from being created.
            byte[] b = Convert.FromBase64String(sta.staRoster);
            System.Text.UTF8Encoding e = new System.Text.UTF8Encoding(false);
            txtblk_staRoster.Text = e.GetString(b);
        }

        private void Btn_Refresh_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private void Btn_Dump_Click(object sender, RoutedEventArgs e)
        {
            GalvelioServiceFactory.getGalvelioService().saveDump();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            // Cancelling the close keeps this instance alive for reuse.
            e.Cancel = true;
        }

        private void UpdateDumpFlags_Click(object sender, RoutedEventArgs e)
        {
            // Each checked box ORs one bit into the mask. For example, DecInputPVRX and
            // RTPInputCVRX checked give (1<<10)|(1<<5) = 1024+32 = 1056. Unchecked or
            // indeterminate boxes add nothing, and a mask of 0 is still sent.
            uint flags = 0;

            if (DecInputPVRX.IsChecked == true)
            {
                flags |= (1 << 10);
            }
            if (DecInputCVRX.IsChecked == true)
            {
                flags |= (1 << 3);
            }
            if (EncOutputPVTX.IsChecked == true)
            {
                flags |= (1 << 9);
            }
            if (EncOutputCVTX.IsChecked == true)
            {
                flags |= (1 << 2);
            }
            if (RTPInputPVRX.IsChecked == true)
            {
                flags |= (1 << 12);
            }
            if (RTPInputCVRX.IsChecked == true)
            {
                flags |= (1 << 5);
            }
            if (RTPOutputPVTX.IsChecked == true)
            {
                flags |= (1 << 13);
            }
            if (RTPOutputCVTX.IsChecked == true)
            {
                flags |= (1 << 6);
            }

            GalvelioServiceFactory.getGalvelioService().setMediaDumpMask(flags);
        }
    }
}
