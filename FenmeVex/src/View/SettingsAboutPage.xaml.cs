/*
 * Sets up the About settings page according to the customization key held by AppUIState. The
 * constructor either collapses the app-download panel or fills its text block with a download site
 * address for the matching key. Clicking the download element opens a site chosen by the same
 * chain of key comparisons, so the address shown and the address opened come from the same field.
 * The upgrade button asks the service for the latest version only when the debug configuration
 * enables upgrades.
 */
using log4net;
using FenmeVex.View.Utils;
using FenmeVex.ViewModel;
using VellaLix.Service;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenmeVex.View
{
    /// <summary>
    /// SettingsAboutPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsAboutPage : Page
    {
        /// <summary>
        /// Static logger named after the class and shared by every instance of the page.
        /// </summary>
        private static ILog log = LogManager.GetLogger(typeof(SettingsAboutPage).Name);

        /// <summary>
        /// Per-customization download addresses; for a given key the constructor displays one of
        /// these fields and the click handler opens that same field.
        /// </summary>
        private string DownloadWebsiteLorlelia = "http://www.partner-one.example/videoconference/product.html";
        private string DownloadWebsiteCAS = "http://portal.partner-two.example";
        private string mDownloadWebsiteRYT = "http://cloud.partner-three.example";
        public SettingsAboutPage()
        {
            InitializeComponent();
            // The comparisons run in order and the first matching key wins; the RENREDEX and
            // ValsaZa keys only collapse the panel and leave the text block as it is.
            if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().RENREDEXCustomizedName) 
                || AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().ValsaZaCustomizedName))
            {
                this.spAppDownload.Visibility = Visibility.Collapsed;
            }
            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().LorleliaCustomizedName))
            {
                this.DownloadWebsiteTb.Text = DownloadWebsiteLorlelia;
            }
            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().MitaRoCustomizedName))
            {
                this.spAppDownload.Visibility = Visibility.Collapsed;
                this.DownloadWebsiteTb.Text = DownloadWebsiteCAS;
            }
            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().PriteToCustomizedName))
            {
                this.DownloadWebsiteTb.Text = mDownloadWebsiteRYT;
            }
            else
            {
                // Any unmatched key keeps the download panel visible only when AppUtils.s_IsPub is
                // true.
                if (!AppUtils.s_IsPub)
                {
                    this.spAppDownload.Visibility = Visibility.Collapsed;
                }
            }
        }
        
        private void CheckUpgradeBtn_Click(object sender, RoutedEventArgs e)
        {
            // When upgradeEnable is false the click does nothing; otherwise the service is queried
            // with the fixed tag "desktop_pc".
            if(AppUIState.getIntance().CommonDebugConfig.upgradeEnable)
                GalvelioServiceFactory.getGalvelioService().restGetLatestVersion("desktop_pc");//升级

        }

        private void appDownload_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Process.Start hands the address to the shell's default handler; any exception is
            // caught and logged as a warning, so a failed launch does not escape the click
            // handler.
            try
            {
                if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().LorleliaCustomizedName))
                    System.Diagnostics.Process.Start(DownloadWebsiteLorlelia);
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().MitaRoCustomizedName))
                {
                    System.Diagnostics.Process.Start(DownloadWebsiteCAS);
                }
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().PriteToCustomizedName))
                {
                    System.Diagnostics.Process.Start(mDownloadWebsiteRYT);
                }
                else
                    System.Diagnostics.Process.Start("http://www.app-vendor.example/download");
            }
            catch (Exception ex)
            {
                log.Warn("fail to open forgetPassword url " + ex.Message);
            }
        }
    }
}
