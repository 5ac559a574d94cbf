using GalaSoft.MvvmLight;
using FenmeVex.View.Utils;
using VellaLix.Utils.Common;
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace FenmeVex.ViewModel
{
	public class AboutViewModle : ViewModelBase
	{
		/// <summary>
		/// version为空
		/// </summary>
		private string version = string.Empty;
        /// <summary>
        /// Field initializers run before the constructor body, so these defaults are already in
        /// place and are replaced only when a customization branch matches.
        /// </summary>
        private BitmapImage mBusinessLogo = (BitmapImage)Application.Current.FindResource("imgLoginLogo");
        private string mBussinessCopyright = (String)Application.Current.FindResource("copyRight");
        private string mClientDownloadUrl = String.Empty;
        private Visibility mCopyrightVisible = Visibility.Visible;

		/// <summary>
		/// Initializes a new instance of the <see cref="AboutViewModle"/> class.
		/// </summary>
		public AboutViewModle()
		{
            string verStr = (String)Application.Current.FindResource("version");
            // The resource label and the software version are joined by one space, e.g. a label
            // "Version" and "2.1.0" give "Version 2.1.0".
            Version = verStr +" "+VersionUtil.getSoftwareVersion();

            if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().RENREDEXCustomizedName))
            {
                BusinessLogo = (BitmapImage)Application.Current.FindResource("imgRENREDEXLogoBig");
            }
            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().LorleliaCustomizedName))
            {
                BusinessLogo = (BitmapImage)Application.Current.FindResource("imgLorleliaLogoBig");
                BussinessCopyright = (String)Application.Current.FindResource("CUSTOM_LORLELIA_COPY_RIGHT");
            }
            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().ValsaZaCustomizedName))
            {
                BusinessLogo = (BitmapImage)Application.Current.FindResource("imgValsaZaLogoBig");
                BussinessCopyright = (String)Application.Current.FindResource("CUSTOM_VALSAZA_COPY_RIGHT");
            }
            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().MitaRoCustomizedName))
            {
                BusinessLogo = (BitmapImage)Application.Current.FindResource("imgMitaRoLogoBig");
                BussinessCopyright = (String)Application.Current.FindResource("CUSTOM_MITARO_COPY_RIGHT");
            }
            else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().PriteToCustomizedName))
            {
                BusinessLogo = (BitmapImage)Application.Current.FindResource("imgPriteToLogoBig");
                BussinessCopyright = (String)Application.Current.FindResource("CUSTOM_FENROBEX_COPYRIGHT");
                CopyrightVisible = Visibility.Collapsed;
            }
		}

		/// <summary>
		/// Gets the business logo.
		/// </summary>
		/// <value>
		/// The business logo.
		/// </value>
		public BitmapImage BusinessLogo
		{
			get { return mBusinessLogo; }
			set
			{
				// A null logo is ignored so the previous image stays; unlike the string setters,
				// assigning the same image still raises a notification.
				if (value != null)
				{
					mBusinessLogo = value;
					RaisePropertyChanged("BusinessLogo");
				}
			}
		}

		/// <summary>
		/// Gets or sets the bussiness copyright.
		/// </summary>
		/// <value>
		/// The bussiness copyright.
		/// </value>
		public string BussinessCopyright
		{
			get { return mBussinessCopyright; }
			set
			{
				// Null or unchanged text is ignored, so no redundant notification is raised.
				if (value != null && !value.Equals(mBussinessCopyright))
				{
					mBussinessCopyright = value;
					RaisePropertyChanged("BussinessCopyright");
				}
			}
		}

		/// <summary>
		/// Gets and sets the version.
		/// </summary>
		/// <value>
		/// The version.
		/// </value>
		public string Version
		{
			get { return version; }
			set
			{
				if (value != null && !value.Equals(version))
				{
					version = value;
					RaisePropertyChanged("Version");
				}
			}
		}

		public string ClientDownloadUrl
		{
			get { return mClientDownloadUrl; }
			set
			{
                // When the static publish flag is set, the passed value is discarded and a fixed
                // address is stored instead; the notification fires in both cases.
                if (AppUtils.s_IsPub)
                {
                    mClientDownloadUrl = "http://www.vendor.example/download";
                }
                else
                {
                    mClientDownloadUrl = value;
                }
				RaisePropertyChanged("ClientDownloadUrl");
			}
		}

        public Visibility CopyrightVisible
        {
            get { return mCopyrightVisible; }
            set
            {
                mCopyrightVisible = value;
                // The expression form raises the notification by property name, and it fires on
                // every set even if the value is unchanged.
                RaisePropertyChanged(() => CopyrightVisible);
            }
        }
		
	}
}
