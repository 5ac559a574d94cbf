/*
 * Window for sharing a media file as content. It hosts the SDK's media video, lists the playlist
 * and drives playback through the SDK's media-file calls. Double-clicking an item runs PlayFile,
 * which marks the item as playing and sets the dual-stream mode for the file. If the mode is
 * unchanged it prepares the file; if the mode changed it stops the stream and sets a flag that
 * CheckRestartDualStream later consumes. SDK events come back through onMediaFileEvent, which
 * starts playback after a successful prepare and moves the progress slider. Closing stops the
 * media file, stops any stream still being sent and resumes the parent window.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using FenmeVex.Locator;
using FenmeVex.View.PopupWindows;
using FenmeVex.ViewModel;
using VellaLix.Service;
using WinXYSDK;

namespace FenmeVex.View
{
    /// <summary>
    /// 共享媒体文件：播放画面、播放控制与播放列表
    /// </summary>
    public partial class MediaFileShareWindow : Window
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(MediaFileShareWindow).Name);

        private MediaFileShareViewModel mViewModel;
        private bool mIsPlaying = false;
        /// <summary>
        /// True while the left button is down on the slider, so SDK position updates do not move
        /// the thumb the user is dragging.
        /// </summary>
        private bool mIsSeeking = false;
        /// <summary>
        /// Set by PlayFile when the mode changed and the old stream was stopped.
        /// </summary>
        private bool mWaitRestartDualStream = false;

        public MediaFileShareWindow()
        {
            InitializeComponent();
            mViewModel = ViewModelLocator.Instance.MediaFileVM;
            DataContext = mViewModel;
        }

        public void SetTitleName()
        {
            mViewModel.TitleName = AppUIState.getIntance().MediaSharingFileName;
        }

        public void updateMediaNumbers()
        {
            ObservableCollection<DataManager.MediaFileInfo> playList = DataManager.GetInstance().MediaFilePlayList;
            playListBox.ItemsSource = playList;
            // The playlist is also bound here, so its count and items come from the same
            // collection.
            tbMediaNumbers.Text = string.Format("{0}", playList.Count);
        }

        /// <summary>
        /// 切换文件需要改变辅流模式时，等辅流停止(Idle)后以新模式重新开始
        /// </summary>
        public bool CheckRestartDualStream()
        {
            if (mWaitRestartDualStream)
            {
                // The flag is cleared before starting, so a second call does not start the stream
                // again.
                mWaitRestartDualStream = false;
                GalvelioServiceFactory.getGalvelioService().dualStreamStart(AppUIState.getIntance().CallIndex, AppUIState.getIntance().DualStreamMode, DualStreamTypeManaged.DUAL_STREAM_TYPE_MEDIA);
                // True tells the caller that a restart was pending and has been issued.
                return true;
            }
            return false;
        }

        public void onMediaFileEvent(MediaFileEventArgMananged arg)
        {
            switch (arg.eventType)
            {
                // Duration and positions are treated as milliseconds by FormatTime. Playback
                // starts as soon as preparation succeeds.
                case MediaFileEventTypeMananged.MF_Prepare_Success:
                    progressSlider.Maximum = arg.duration;
                    progressSlider.Value = 0;
                    GalvelioServiceFactory.getGalvelioService().mediaFileStart();
                    SetPlayingState(true);
                    break;
                case MediaFileEventTypeMananged.MF_Prepare_Error:
                case MediaFileEventTypeMananged.MF_Track_Error:
                    log.Error(string.Format("onMediaFileEvent {0}, errorCode: {1}", arg.eventType, arg.errorCode));
                    SetPlayingState(false);
                    break;
                default:
                    // Any other event updates the position, except while the user is dragging the
                    // slider.
                    if (!mIsSeeking)
                    {
                        progressSlider.Value = arg.position;
                    }
                    break;
            }
            // The label is refreshed after every event: a value of 65000 with a maximum of 3600000
            // shows 00:01:05/01:00:00.
            tbTime.Text = string.Format("{0}/{1}", FormatTime(progressSlider.Value), FormatTime(progressSlider.Maximum));
        }

        private void PlayFile(DataManager.MediaFileInfo mediaFileInfo)
        {
            // Every item's marker is cleared first, so only the chosen file is marked as playing.
            foreach (DataManager.MediaFileInfo info in DataManager.GetInstance().MediaFilePlayList)
            {
                info.CurPlaying = "";
            }
            mediaFileInfo.CurPlaying = "playing";

            AppUIState.getIntance().MediaSharingFileName = mediaFileInfo.mSafeFileName;
            AppUIState.getIntance().MediaSharingFilePath = mediaFileInfo.mFilePath;
            SetTitleName();

            // Content-only calls set the mode through the content view model instead of the call
            // session.
            CommonViewModel vm = ViewModelLocator.Instance.CallSessionVM;
            if (AppUIState.getIntance().CallType == UIDialType.ContentOnly)
            {
                vm = ViewModelLocator.Instance.ContentRecvVM;
            }

            // The mode is saved before SetDualStreamMode can change it, so a change can be
            // detected.
            DualStreamModeManaged lastMode = AppUIState.getIntance().DualStreamMode;
            if (!vm.SetDualStreamMode(mediaFileInfo.mFilePath))
            {
                // A file that gets no usable mode is rejected with a notice, and neither the
                // stream nor playback is touched.
                AppUIState.getIntance().popupNotify((string)Application.Current.FindResource("MEDIA_SHARING_VIDEO_OUTOFRANGE"), this);
                return;
            }

            if (lastMode != AppUIState.getIntance().DualStreamMode)
            {
                // The flag is set before the stop so the restart can follow once the stream goes
                // idle.
                mWaitRestartDualStream = true;
                GalvelioServiceFactory.getGalvelioService().dualStreamStop(AppUIState.getIntance().CallIndex, lastMode, DualStreamTypeManaged.DUAL_STREAM_TYPE_MEDIA);
            }
            else
            {
                // With the mode unchanged, the file is prepared at once; the Prepare_Success event
                // then starts playback.
                GalvelioServiceFactory.getGalvelioService().mediaFilePrepare(mediaFileInfo.mFilePath, (float)(mViewModel.VolumnValue / 100));
            }
        }

        private void SetPlayingState(bool isPlaying)
        {
            mIsPlaying = isPlaying;
            BtnPlay.Content = isPlaying ? "Pause" : "Play";
        }

        private string FormatTime(double milliseconds)
        {
            // 3725000 ms shows as 01:02:05.
            return TimeSpan.FromMilliseconds(milliseconds).ToString(@"hh\:mm\:ss");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mediaVideoBorder.Child = GalvelioServiceFactory.getGalvelioService().getVideoElement4MediaFile();
            updateMediaNumbers();
            mViewModel.LoadedCommand.Execute(null);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            mediaVideoBorder.Child = null;
            // Playback stops before the stream, and the stream is stopped only while it is still
            // Sending in a call.
            GalvelioServiceFactory.getGalvelioService().mediaFileStop();
            if (AppUIState.getIntance().mDualStreamState == DualStreamStateManaged.Sending && AppUIState.getIntance().CallIndex != -1)
            {
                GalvelioServiceFactory.getGalvelioService().dualStreamStop(AppUIState.getIntance().CallIndex, AppUIState.getIntance().DualStreamMode, DualStreamTypeManaged.DUAL_STREAM_TYPE_MEDIA);
            }
            AppUIState.getIntance().ParentWindowResume();
        }

        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            // The button toggles between pause and start, and the state flips without checking the
            // SDK.
            if (mIsPlaying)
            {
                GalvelioServiceFactory.getGalvelioService().mediaFilePause();
            }
            else
            {
                GalvelioServiceFactory.getGalvelioService().mediaFileStart();
            }
            SetPlayingState(!mIsPlaying);
        }

        private void progressSlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing on the slider suspends position updates from events.
            mIsSeeking = true;
        }

        private void progressSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            mIsSeeking = false;
            // Seeking happens only on release, to the slider's value in milliseconds.
            GalvelioServiceFactory.getGalvelioService().mediaFileSeek((long)progressSlider.Value);
        }

        private void playListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataManager.MediaFileInfo mediaFileInfo = playListBox.SelectedItem as DataManager.MediaFileInfo;
            if (mediaFileInfo != null)
            {
                PlayFile(mediaFileInfo);
            }
        }

        private void BtnDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            DeleteAll deleteAll = new DeleteAll();
            // The confirmation is modal and owned by this window.
            deleteAll.Owner = this;
            deleteAll.ShowDialog();
        }

        private void BtnStopShare_Click(object sender, RoutedEventArgs e)
        {
            AppUIState.getIntance().StopShare();
        }

        private void BtnMainMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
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
