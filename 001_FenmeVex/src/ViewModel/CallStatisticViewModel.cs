using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using VellaLix.Service;
using VellaLix.Utils.Common;
using System.Collections.ObjectModel;
using FenmeVex.View;
using log4net;
using FenmeVex.View.Utils;
using log4net.Util;

namespace FenmeVex.ViewModel
{
    class CallStatisticViewModel : ObservableObject
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(CallStatisticViewModel).Name);
        ObservableCollection<CallStatictisLineItems> mNetworkDetectStatictis = null;
        ObservableCollection<CallStatictisLineItems> mContentStatictis = null;
        ObservableCollection<CallStatictisLineItems> mParticipantStatictis = null;

        public CallStatisticViewModel()
        {
        }

        public bool HasNetworkDetectStatictis { 
            get { 
                return mNetworkDetectStatictis != null && mNetworkDetectStatictis.Count > 0; } }
        public ObservableCollection<CallStatictisLineItems> NetworkDetectStatictis
        {
            get
            {
                return mNetworkDetectStatictis;
            }
            set
            {
                mNetworkDetectStatictis = value;
                RaisePropertyChanged("NetworkDetectStatictis");
                RaisePropertyChanged("HasNetworkDetectStatictis");
            }
        }

        public bool HasContentStatictis
        {
            get
            {
                return mContentStatictis != null && mContentStatictis.Count > 0;
            }
        }
        public ObservableCollection<CallStatictisLineItems> ContentStatictis
        {
            get
            {
                return mContentStatictis;
            }
            set
            {
                mContentStatictis = value;
                RaisePropertyChanged("ContentStatictis");
                RaisePropertyChanged("HasContentStatictis");
            }
        }

        public bool HasParticipantStatictis
        {
            get
            {
                return mParticipantStatictis != null && mParticipantStatictis.Count > 0;
            }
        }
        public ObservableCollection<CallStatictisLineItems> ParticipantStatictis
        {
            get
            {
                return mParticipantStatictis;
            }
            set
            {
                mParticipantStatictis = value;
                RaisePropertyChanged("ParticipantStatictis");
                RaisePropertyChanged("HasParticipantStatictis");
            }
        }
    }
}
