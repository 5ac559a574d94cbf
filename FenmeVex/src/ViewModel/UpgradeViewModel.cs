/*
 * Tracks the upgrade dialog's state and downloads a new installer. `init` reads the latest version
 * name, URL and mandatory flag from `AppUIState` to pick the starting state. `startDownload`
 * fetches the installer asynchronously into the given directory, and `Progress` follows the
 * download. `stop` cancels it. The completion handler then returns to the initial state, marks
 * failure, or runs the installer and shuts the application down. A non-null `mWebClient` means a
 * download is in flight, and both `init` and `startDownload` do nothing while it is set.
 */
using GalaSoft.MvvmLight;
using log4net;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;

namespace FenmeVex.ViewModel
{
    public class UpgradeViewModel : ViewModelBase
    {
        /// <summary>
        /// Logger named after the class, used for download start, cancel, error and completion
        /// messages.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(UpgradeViewModel).Name);

        private UpgradeState mState = UpgradeState.E_INIT;
        private string mVersionName = string.Empty;
        private int mProgress = 0;
        /// <summary>
        /// Set only while a download is running and cleared in the completion handler or when
        /// starting fails, so it doubles as the busy flag.
        /// </summary>
        private WebClient mWebClient = null;
        /// <summary>
        /// Full local path of the installer, kept so the completion handler can start it.
        /// </summary>
        private string mSetupFile = string.Empty;

        /// <summary>
        /// Each setter raises `PropertyChanged` so bound views refresh state, version text and the
        /// progress bar.
        /// </summary>
        public UpgradeState State
        {
            get { return mState; }
            set
            {
                mState = value;
                RaisePropertyChanged("State");
            }
        }

        public string VersionName
        {
            get { return mVersionName; }
            set
            {
                mVersionName = value;
                RaisePropertyChanged("VersionName");
            }
        }

        public int Progress
        {
            get { return mProgress; }
            set
            {
                mProgress = value;
                RaisePropertyChanged("Progress");
            }
        }

        /// <summary>
        /// Returns early during a download so a running transfer keeps its `E_DOWNLOADING` state;
        /// mandatory upgrade takes precedence over the URL check.
        /// </summary>
        public void init()
        {
            if (mWebClient != null)
                return;

            VersionName = AppUIState.getIntance().LatestVersionName;
            Progress = 0;
            if (AppUIState.getIntance().MandatoryUpgrade)
                State = UpgradeState.E_MANDATORY_UPGRADE;
            else if (string.IsNullOrEmpty(AppUIState.getIntance().LatestVersionUrl))
                State = UpgradeState.E_INIT;
            else
                State = UpgradeState.E_HAS_NEW_VERSOIN;
        }

        /// <summary>
        /// Ignored when no URL is known or a download is already running.
        /// </summary>
        public void startDownload(string exeDir)
        {
            string url = AppUIState.getIntance().LatestVersionUrl;
            if (string.IsNullOrEmpty(url) || mWebClient != null)
                return;

            try
            {
                // Keeps only the last segment of the URL path; a URL whose path ends in
                // `/files/setup.exe` saves as `setup.exe` inside `exeDir`, and any query string is
                // dropped.
                mSetupFile = Path.Combine(exeDir, Path.GetFileName(new Uri(url).AbsolutePath));
                log.Info("startDownload " + url + " to " + mSetupFile);
                Progress = 0;
                State = UpgradeState.E_DOWNLOADING;
                mWebClient = new WebClient();
                mWebClient.DownloadProgressChanged += onDownloadProgressChanged;
                mWebClient.DownloadFileCompleted += onDownloadFileCompleted;
                mWebClient.DownloadFileAsync(new Uri(url), mSetupFile);
            }
            catch (Exception e)
            {
                log.Error("startDownload error: " + e);
                // Resetting the client lets a later `startDownload` call try again instead of
                // being blocked by the busy check.
                mWebClient = null;
                State = UpgradeState.E_FAILURE;
            }
        }

        /// <summary>
        /// `CancelAsync` does not stop at once; the completion handler later runs with `Cancelled`
        /// set.
        /// </summary>
        public void stop()
        {
            if (mWebClient != null)
                mWebClient.CancelAsync();
        }

        private void onDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Progress = e.ProgressPercentage;
        }

        /// <summary>
        /// The client is disposed and nulled before branching because `init`, called on cancel,
        /// returns early while `mWebClient` is non-null.
        /// </summary>
        private void onDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            mWebClient.Dispose();
            mWebClient = null;
            if (e.Cancelled)
            {
                log.Info("download cancelled");
                init();
            }
            else if (e.Error != null)
            {
                log.Error("download error: " + e.Error);
                State = UpgradeState.E_FAILURE;
            }
            else
            {
                log.Info("download completed, start " + mSetupFile);
                State = UpgradeState.E_COMPLETED;
                // Starts the downloaded installer and then exits so it can replace the running
                // program.
                Process.Start(mSetupFile);
                Application.Current.Shutdown();
            }
        }
    }
}
