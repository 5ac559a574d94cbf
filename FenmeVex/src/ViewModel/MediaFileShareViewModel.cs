/*
 * Drives the media file sharing window. It holds the window title and playback volume, and exposes
 * a command that lets the user pick a media file and hands it to the Galvelio service. The chosen
 * file's name and path are stored in the shared AppUIState, and LoadedCommand reads the name from
 * there for the title. Picking a file either changes the shared dual-stream mode or, when that
 * mode already matches, prepares the file directly.
 */
using GalaSoft.MvvmLight;
using VellaLix.Service;
using System;
using WinXYSDK;
using GalaSoft.MvvmLight.Command;
using log4net;
using Microsoft.Win32;
using System.Windows.Input;
using System.Windows;
using FenmeVex.View;

namespace FenmeVex.ViewModel
{
    public class MediaFileShareViewModel : ViewModelBase
    {
		private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(CallSessionWindow).Name);
		
		private string mTitleName;
		/// <summary>
		/// The setter divides this by 100, so the default of 50 corresponds to the 0.5 used when
		/// preparing a file.
		/// </summary>
		private double mVolumnValue = 50;

        private System.Windows.Input.ICommand mOpenMediaFileCommand;
        private System.Windows.Input.ICommand mLoadedCommand;
      
        public MediaFileShareViewModel()
        {
            
        }

        public string TitleName
        {
            get
            {
                return mTitleName;
            }
            set
            {
                //viewmodel  notify view update
                this.mTitleName = value;
                base.RaisePropertyChanged("TitleName");
            }
        }

        public double VolumnValue
        {
            get
            {
                return mVolumnValue;
            }
            set
            {
                mVolumnValue = value;
                // Converts to the service's fraction, e.g. 75 becomes 0.75f; no change
                // notification is raised.
                GalvelioServiceFactory.getGalvelioService().mediaFileAdjustVolume((float)(mVolumnValue/100));
            }
        }
		
        public System.Windows.Input.ICommand OpenMediaFileCommand
        {
            get
            {
                // The command is created on first access and cached in the field.
                return mOpenMediaFileCommand ?? (mOpenMediaFileCommand = new RelayCommand(() =>
                {
                   
                    #region 打开true则是表示选择的文件的true选项，如果选择的是false选项则返回false
                    OpenFileDialog openFileDialog = new OpenFileDialog();
                    openFileDialog.Filter = "Media Files(*.wmv,*.mp4,*.mpeg,*.avi,*.mov,*.rmvb,*.mkv,*.3gp,*.mp3,*.wav,*.wma)|*.wmv;*.mp4;*.mpeg;*.avi;*.mov;*.rmvb;*.mkv;*.3gp;*.mp3;*.wav;*.wma|" + "All Files(*.*)|*.*"; //设置要选择的文件的类型
                    openFileDialog.FilterIndex = 1;//代表上面条件所选的下表  
                    // Several files can be selected, but only FileName and SafeFileName are read,
                    // and these refer to the first selection.
                    openFileDialog.Multiselect = true;//是否允许多文件选择
                    Nullable<bool> result = openFileDialog.ShowDialog();  //显式打开  OpenFileDialog类样式窗体  
                    // ShowDialog returns a nullable bool; only an explicit true continues.
                    if (result == true)
                    {
                        // Name and path are stored before validation, so they are updated even if
                        // the file is rejected below.
                        AppUIState.getIntance().MediaSharingFileName = openFileDialog.SafeFileName;
                        AppUIState.getIntance().MediaSharingFilePath = openFileDialog.FileName;
                        // Picture-only stays as the mode when the file type matches no case.
                        DualStreamModeManaged dualStreamMode = DualStreamModeManaged.DUAL_STREAM_MODE_PICTURE_ONLY;
                        MediaFileInfoManaged fileInfo = GalvelioServiceFactory.getGalvelioService().getMediaFileType(openFileDialog.FileName);
                        // Anything wider than 1920 or taller than 1080 is refused with a popup;
                        // e.g. 2560x1440 stops here, with no mode change and no prepare.
                        if (fileInfo.width > 1920 || fileInfo.height > 1080)
                        {
                            log.Error("sharing media file resulution large than 1080, height: " + fileInfo.height + " width: " + fileInfo.width);
                            MessageHint(Application.Current.FindResource("MEDIA_SHARING_VIDEO_OUTOFRANGE") as string);
                            return;
                        }
                        else
                        {
                            switch (fileInfo.type)
                            {
                                case MediaFileTypeManaged.MEDIAFILE_AUDIO:
                                    dualStreamMode = DualStreamModeManaged.DUAL_STREAM_MODE_AUDIO_ONLY;
                                    break;
                                case MediaFileTypeManaged.MEDIAFILE_PICTURE:
                                    dualStreamMode = DualStreamModeManaged.DUAL_STREAM_MODE_PICTURE_ONLY;
                                    break;
                                case MediaFileTypeManaged.MEDIAFILE_AUDIO_VIDEO:
                                    dualStreamMode = DualStreamModeManaged.DUAL_STREAM_MODE_FRAME_RATE_PRIORITY;
                                    break;
                                case MediaFileTypeManaged.MFTM_NONE:
                                    dualStreamMode = DualStreamModeManaged.kDualStreamNone;
                                    break;
                            }

                        }
                        // If the mode differs, only the shared mode is updated and
                        // mediaFilePrepare is not called here; if it already matches, the file is
                        // prepared directly with 0.5f.
                        if (dualStreamMode != AppUIState.getIntance().DualStreamMode)
                        {
                            AppUIState.getIntance().DualStreamMode = dualStreamMode;
                        }
                        else
                        {
                            GalvelioServiceFactory.getGalvelioService().mediaFilePrepare(openFileDialog.FileName, 0.5f);
                        }
                       
                    }
                    #endregion

                }));
            }
        }

        /// <summary>
        /// Shows the text as a popup over the shared media sharing window.
        /// </summary>
        private void MessageHint(string v)
        {
            AppUIState.getIntance().popupNotify(v, AppUIState.getIntance().ShareMediaWindow);
        }

        public System.Windows.Input.ICommand LoadedCommand
        {
            get
            {
                // Runs when the view loads: it copies the selected file name into the title and
                // calls ParentWindowBtnDisable on the shared state.
                return mLoadedCommand ?? (mLoadedCommand = new RelayCommand(() =>
                {
                    TitleName = AppUIState.getIntance().MediaSharingFileName;
                    AppUIState.getIntance().ParentWindowBtnDisable();
                }));
            }
        }

      
    }
}
