/*
 * Turns the call statistics reported by the Galvelio service into three bindable tables: network
 * detection, content media and participant media. Refresh fetches one snapshot and replaces each
 * collection wholesale. Each collection setter raises its own change and also the matching Has
 * flag, which is true only for a non-null, non-empty list. In every row the first item is the row
 * label, and the first row is a header with that slot left blank.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using VellaLix.Service;
using VellaLix.Service.Types;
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

        // 从引擎的统计信息刷新三个列表
        public void Refresh()
        {
            // A null snapshot returns early, leaving all three tables as they were.
            StatisticsInfo info = GalvelioServiceFactory.getGalvelioService().getStatisticsInfo();
            if (info == null)
            {
                return;
            }
            // When network info is missing, an empty list is still assigned, so
            // HasNetworkDetectStatictis becomes false.
            ObservableCollection<CallStatictisLineItems> network = new ObservableCollection<CallStatictisLineItems>();
            if (info.networkInfo != null)
            {
                StatisticsInfo.NetworkInfo n = info.networkInfo;
                network.Add(new CallStatictisLineItems { mItem2 = "RTT", mItem3 = "Detect BW", mItem4 = "Jitter", mItem5 = "Lost" });
                // The TX and RX rows both show the same round-trip time; only bandwidth, jitter
                // and loss differ per direction.
                network.Add(new CallStatictisLineItems { mItem1 = "TX", mItem2 = n.rtt.ToString(), mItem3 = n.txDetectBw.ToString(), mItem4 = n.txJitter.ToString(), mItem5 = n.txLost.ToString() });
                network.Add(new CallStatictisLineItems { mItem1 = "RX", mItem2 = n.rtt.ToString(), mItem3 = n.rxDetectBw.ToString(), mItem4 = n.rxJitter.ToString(), mItem5 = n.rxLost.ToString() });
            }
            NetworkDetectStatictis = network;
            ContentStatictis = mediaLines(info.content);
            ParticipantStatictis = mediaLines(info.people);
        }

        /// <summary>
        /// Builds the rows for one media section: a header, then audio TX, audio RX, video TX and
        /// video RX rows in that order. Null arrays are treated as empty and null strings as blank.
        /// </summary>
        private ObservableCollection<CallStatictisLineItems> mediaLines(StatisticsInfo.MediaInfo media)
        {
            ObservableCollection<CallStatictisLineItems> lines = new ObservableCollection<CallStatictisLineItems>();
            if (media == null)
            {
                return lines;
            }
            lines.Add(new CallStatictisLineItems { mItem2 = "Name", mItem3 = "Codec", mItem4 = "Bandwidth", mItem5 = "Resolution", mItem6 = "Frame rate" });
            foreach (StatisticsInfo.AudioInfo a in media.audioTxInfo ?? new StatisticsInfo.AudioInfo[0])
                lines.Add(new CallStatictisLineItems { mItem1 = "Audio TX", mItem2 = a.disName ?? "", mItem3 = a.codecType ?? "", mItem4 = a.actBw.ToString() });
            foreach (StatisticsInfo.AudioInfo a in media.audioRxInfo ?? new StatisticsInfo.AudioInfo[0])
                lines.Add(new CallStatictisLineItems { mItem1 = "Audio RX", mItem2 = a.disName ?? "", mItem3 = a.codecType ?? "", mItem4 = a.actBw.ToString() });
            // Video TX rows have no name column, so mItem2 stays unset.
            foreach (StatisticsInfo.VideoTxInfo v in media.videoTxInfo ?? new StatisticsInfo.VideoTxInfo[0])
                lines.Add(new CallStatictisLineItems { mItem1 = "Video TX", mItem3 = v.codecType ?? "", mItem4 = v.actBw.ToString(), mItem5 = v.resolution ?? "", mItem6 = v.frameRate.ToString() });
            foreach (StatisticsInfo.VideoRxInfo v in media.videoRxInfo ?? new StatisticsInfo.VideoRxInfo[0])
                lines.Add(new CallStatictisLineItems { mItem1 = "Video RX", mItem2 = v.disName ?? "", mItem3 = v.codecType ?? "", mItem4 = v.actBw.ToString(), mItem5 = v.resolution ?? "", mItem6 = v.frameRate.ToString() });
            // If only the header was added, an empty list is returned so the Has flag reads false
            // instead of a header showing with no data; e.g. one audio TX entry gives 2 lines and
            // is kept.
            return lines.Count > 1 ? lines : new ObservableCollection<CallStatictisLineItems>();
        }

        /// <summary>
        /// Computed from the field; it raises no notification itself and relies on the
        /// NetworkDetectStatictis setter to announce changes.
        /// </summary>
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
