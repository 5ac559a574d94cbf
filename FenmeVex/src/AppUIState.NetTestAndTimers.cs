/*
 * Runs a network bandwidth test through mNNT and publishes its outcome to NetTestData. It also
 * loads remote participants' portraits, keeps the route and net-test server choices that REST
 * callbacks report, and drives three System.Timers timers. NetTestStart resets NetTestData and
 * starts the tester; the tester's callbacks are marshalled through mAppDispatcher before
 * NetTestData is updated. For call recovery, updateDBAutoRecallInfo, a one-second persistence
 * timer and meetingResume share mAutoRecallInfo under mAutoRecallLock, and meetingResume redials
 * the stored call when it is recent enough. A calling-tip timer, a remote-volume poll and a
 * one-time share notice feed popups and the call windows, and NativeMethods wraps user32 calls
 * that restore a window.
 */
using log4net;
using FenmeVex.ViewModel;
using VellaLix.Module.DataCenter;
using VellaLix.Module.Log;
using VellaLix.Module.RestAPI;
using VellaLix.Module.WebSocket;
using VellaLix.Service;
using VellaLix.Service.Types;
using VellaLix.Utils.Common;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using WinXYSDK;
using FenmeVex.View;
using FenmeVex.Common;
using System.Windows.Forms;
using UICommons;
using System.Windows.Controls.Primitives;
using Window = System.Windows.Window;
using Application = System.Windows.Application;
using Timer = System.Timers.Timer;
using ComboBox = System.Windows.Controls.ComboBox;
using Point = System.Drawing.Point;
using FenmeVex.View.Utils;

namespace FenmeVex
{
    partial class AppUIState : IGalvelioServiceObserver, INativeMediaCallbacks, ILogUploaderCallbacks, IRestAPICallBacks,IDatabaseMgrCallbacks,IAccessMgrCallbacks,IWinXYSDKCallbacks,IWhiteboardMgrCallbacks,IAnnotationMgrCallbacks,IWinNetToolCallbacks
    {
        /// <summary>
        /// Logger named after the class's simple name; the server-event handlers of this partial
        /// class log through it too.
        /// </summary>
        private static readonly log4net.ILog log = LogManager.GetLogger(typeof(AppUIState).Name);
        private static volatile object lockObj = new object();
        private static volatile object ChildwindowlockObj = new object();
        /// <summary>
        /// Guards mAutoRecallInfo, which the recall timer reads on a thread-pool thread while
        /// updateDBAutoRecallInfo and meetingResume write it; each database write of the record
        /// shown here happens inside this lock.
        /// </summary>
        private static readonly object mAutoRecallLock = new object();

        //BW test
        public void NetTestStart()
        {
            // Starts from the configured test server; it is replaced below by the server reported
            // through onRestGetNetTestServer once route options have arrived.
            string ipString = mNetTestServer.ip;
            ushort port = mNetTestServer.port;

            // onRestGetRouteOptions assigns routeOptions even when its site list is null, so any
            // route reply switches the test to mNetTestServer_auto.
            if (routeOptions != null)
            {
                ipString = mNetTestServer_auto.ip;
                port = mNetTestServer_auto.port;
            }

            // Clearing the flag and the result before starting lets observers of NetTestData tell
            // this run's outcome from an earlier one; if the guard below skips the start,
            // NetTestCompleted stays false.
            NetTestData.GetInstance().NetTestCompleted = false;
            NetTestData.GetInstance().NetTestResult = null;

            string gwIp = GetGateway();
            log.Info("net test NetTestStart serverip:" + ipString + ", gwIp: " + gwIp + ", serverPort: "+port);
            // An empty IP or a port of 0 means no server is known, so no test is started.
            if (ipString != string.Empty && port != 0)
            {
                ClientParamManaged param = new ClientParamManaged();
                param.serverIp = ipString;
                param.serverPort = port;
                param.gwIp = gwIp;
                param.userId = (UInt64)mUserDevice.id;
                // The starting bitrate is 2048 * 1024 = 2,097,152, while the upload and download
                // targets use 2048 * 1000 = 2,048,000; both directions use a packet size of 400.
                param.startBitrate = 2048 * 1024;
                param.uploadBitrate = 2048 * 1000;
                param.uploadPkgSize = 400;
                param.downloadBitrate = 2048 * 1000;
                param.downloadPkgSize = 400;
                param.isAutoDetect =true;
                // Outcomes come back through oBwTestResult, onBwTestException and onComplete.
                mNNT.start(param);
            }
        }
        public void NetTestStop()
        {
            log.Info("net test NetTestStop");
            mNNT.stop();
        }
        /// <summary>
        /// Logs every receive and send detail entry, then publishes the whole result on the UI
        /// thread; onComplete signals completion separately.
        /// </summary>
        public void oBwTestResult(BwTestResultManaged result)
        {
            log.Info("net test oBwTestResult");
            // Detail logging needs both arrays, but the result is published below even when it is
            // null or incomplete.
            if (result != null && result.recvDetail != null && result.sendDetail != null)
            {
                
                log.Info("---net test result---: recvDetail.length: " + result.recvDetail.Length);
                for (int i = 0; i < result.recvDetail.Length; i++)
                {
                    log.Info("---net test result--- recvDetail bandWidth: " + result.recvDetail[i].bandwidth + ", setBandwidth: " + result.recvDetail[i].setBandwidth + ", jitter: " + result.recvDetail[i].jitter + ", lostRate: " + result.recvDetail[i].lostRate + ", missorder: " + result.recvDetail[i].missorder + ", pktNum: " + result.recvDetail[i].pktNum + ", rtt: " + result.recvDetail[i].rtt);
                }

                log.Info("---net test result--- sendDetail.length: " + result.sendDetail.Length);
                for (int i = 0; i < result.sendDetail.Length; i++)
                {
                    log.Info("---net test result---: sendDetail bandWidth: " + result.sendDetail[i].bandwidth + ", setBandwidth: " + result.sendDetail[i].setBandwidth + ", jitter: " + result.sendDetail[i].jitter + ", lostRate: " + result.sendDetail[i].lostRate + ", missorder: " + result.sendDetail[i].missorder + ", pktNum: " + result.sendDetail[i].pktNum + ", rtt: " + result.sendDetail[i].rtt);
                }
            }
            // The update is queued on the UI thread, whichever thread delivered the callback.
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                NetTestData.GetInstance().NetTestResult = result;

            }));
        }
        public void onPingResult(PingResultManaged result)
        {
            log.Info("net test onPingResult");
        }
        public void onDisplay(DisplayManaged display)
        {
            log.Info("net test onDisplay");
        }
        public void onTracerouteResult(TracerouteResultManaged result)
        {
            log.Info("net test onTracerouteResult");
        }
        public void onPingException(PingExceptionManaged exception)
        {
            log.Info("net test onPingException");
        }
        /// <summary>
        /// An exception ends the run: the exception is stored, any result is cleared and
        /// NetTestCompleted is set, all in one dispatcher action so observers see the three changes
        /// together.
        /// </summary>
        public void onBwTestException(BwTestExceptionManaged exception)
        {
            log.Info("net test onBwTestException");
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                NetTestData.GetInstance().NetTestException = exception;
                NetTestData.GetInstance().NetTestResult = null;
                NetTestData.GetInstance().NetTestCompleted = true;
            }));
            
                
        }
        public void onStatInfo(StateInfoManaged stateInfo)
        {
            log.Info("net test onStatInfo endpointId: " + stateInfo.endpointId + ", isSend: " + stateInfo.isSend);
        }
        /// <summary>
        /// Marks the run finished on the UI thread; if oBwTestResult was called first, its queued
        /// result is applied before this flag, because dispatcher actions of equal priority run in
        /// order.
        /// </summary>
        public void onComplete()
        {
            log.Info("net test onComplete");
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                NetTestData.GetInstance().NetTestCompleted = true;
            }));
        }

        /// <summary>
        /// getPortait returns an image at once and calls onUserIamgeDownloadCompleted later when a
        /// download finishes; the immediate image is applied only when it is not the default
        /// placeholder.
        /// </summary>
        public void SetRemoteHeaderImage(string avtUrl)
        {
            if (avtUrl != null && avtUrl.Length > 0)
            {
                BitmapImage headerImg = PortraitMgr.getInstance().getPortait(avtUrl, onUserIamgeDownloadCompleted,true);
                if (!PortraitMgr.getInstance().isDefaultUserImage(headerImg))
                    setUserPortrait(headerImg);
            }
        }

        /// <summary>
        /// Decoding and applying the downloaded file both happen on the UI thread, where the
        /// portrait is bound.
        /// </summary>
        private void onUserIamgeDownloadCompleted(string url, string localFileName)
        {
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                BitmapImage headerImg = decodeImage(localFileName);
                setUserPortrait(headerImg);
            }));
        }

        /// <summary>
        /// Builds a BitmapImage from an absolute file path; if that throws, it logs and falls back
        /// to the imageDefaulContact application resource.
        /// </summary>
        private BitmapImage decodeImage(string fileName)
        {
            BitmapImage headerImg = null;
            try
            {
                headerImg = new BitmapImage();
                headerImg.BeginInit();
                headerImg.UriSource = new Uri(fileName, UriKind.Absolute);
                headerImg.EndInit();

            }
            catch (Exception e)
            {
                log.Warn("fail to decode image after download " + fileName, e);
                headerImg = (BitmapImage)Application.Current.FindResource("imageDefaulContact");
            }
            return headerImg;
        }
        /// <summary>
        /// Applies the portrait to one target, picked in this order: incoming-call window,
        /// call-session window, content-only window.
        /// </summary>
        private void setUserPortrait(BitmapImage image)
        {
            try
            {
                // The incoming-call window is fed through DataManager rather than a view model; if
                // a DataContext has another type, the as-cast yields null and the resulting
                // exception is caught and logged below.
                if (mIncomingCallWindow != null)
                    DataManager.GetInstance().IncomingDeviceImage = image;
                else if (mCallSessionWindow != null)
                    (mCallSessionWindow.DataContext as CallSessionViewModel).RemoteHeaderImage = image;
                else if (mContentOnlyWindow != null)
                    (mContentOnlyWindow.DataContext as ContentOnlyViewModel).RemoteHeaderImage = image;
            }
            catch (Exception e)
            {
                log.Warn("bad portrait image " + e.ToString());
            }
        }

        public void onSurveillanceLayoutInfoChanged(string layoutStr)
        {
            log.Info(string.Format("onSurveillanceLayoutInfoChanged-{0}", layoutStr));
        }

        /// <summary>
        /// Logs the reply, then handles it on the UI thread.
        /// </summary>
        public void onRestMeetingUserUrlInfo(CallUrlInfoResponse urlInfo,RestAPIResults result)
        {
            if(urlInfo == null)
                log.Info(string.Format("onRestMeetingUserUrlInfo result:{0},urlInfo: NULL", result.ToString()));
            else
            log.Info(string.Format("onRestMeetingUserUrlInfo result:{0},urlInfo:{1}", result.ToString(), urlInfo == null ? "NULL" : urlInfo.ToString()));

            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                onMeetingCallUrlInfo_priv(urlInfo,result);
            }));
        }

        /// <summary>
        /// Only a successful reply that carries data updates the meeting portrait, keyed by the
        /// call URL.
        /// </summary>
        private void onMeetingCallUrlInfo_priv(CallUrlInfoResponse urlInfo, RestAPIResults result)
        {
            if (result == RestAPIResults.NoError && urlInfo != null)
            {
                SetRemoteHeaderUserImage(urlInfo.callUrl,urlInfo.avatar);
            }
        }

        /// <summary>
        /// Stores the immediately returned image under key, then replaces it with the decoded
        /// download when the callback fires on the UI thread; a null or empty url leaves the map
        /// untouched.
        /// </summary>
        private void SetRemoteHeaderUserImage(string key,string url)
        {
            if (url != null && url.Length > 0) 
            {
                BitmapImage headerImg = PortraitMgr.getInstance().getPortait(url, (u, localFileName) => mAppDispatcher.BeginInvoke(new Action(() => setMeetingUserImage(key, decodeImage(localFileName)))),true);
                setMeetingUserImage(key,headerImg);
            }
        }
        /// <summary>
        /// Inserts or overwrites the entry in the static
        /// CallSessionViewModel.LatoutCellUserImagelist, so a later image for the same key replaces
        /// the earlier one.
        /// </summary>
        private void setMeetingUserImage(string key,BitmapImage image)
        {
            if (CallSessionViewModel.LatoutCellUserImagelist.ContainsKey(key))
            {
                CallSessionViewModel.LatoutCellUserImagelist[key] = image;
            }
            else
            {
                CallSessionViewModel.LatoutCellUserImagelist.Add(key, image);
            }
        }

        /// <summary>
        /// Route options are applied on the UI thread because SiteItemList and the main window are
        /// touched; exceptions are logged and swallowed.
        /// </summary>
        public void onRestGetRouteOptions(RouteOptionsResponse _routeOptions)
        {
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    routeOptions = _routeOptions;
                    if (routeOptions?.siteList != null)
                    {
                        // The old collection is cleared before it is replaced, so anything still
                        // bound to it sees it empty; a new ObservableCollection is built from the
                        // site list and the main window then re-reads the selection.
                        SiteItemList.Clear();
                        SiteItemList = new ObservableCollection<SiteItem>(_routeOptions.siteList);
                        mMainCtlWindow.UpdateServerRouteSelected();
                    }
                }
                catch (Exception e)
                {
                    log.Error(e);
                }
            }));
        }

        /// <summary>
        /// Records the chosen site path on the stored route options; does nothing until route
        /// options have arrived.
        /// </summary>
        public void onRestSetRouteSelectedOption(string _sitePathId)
        {
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if (routeOptions != null)
                {
                    routeOptions.currentSitePathId = _sitePathId;
                }
            }));
        }

        /// <summary>
        /// Parses "host:port" into mNetTestServer_auto; for example, "nettest-host:5000" gives ip
        /// "nettest-host" and port 5000. A value without a colon is ignored, and segments after the
        /// port are dropped.
        /// </summary>
        public void onRestGetNetTestServer(NetToolServerResponse netTestServerResp)
        {
            if (!string.IsNullOrEmpty(netTestServerResp.netTestServer))
            {
                string[] ipPort = netTestServerResp.netTestServer.Split(':');
                if (ipPort.Length < 2)
                    return;
                mNetTestServer_auto.name = "nettest";
                mNetTestServer_auto.ip = ipPort[0];
                mNetTestServer_auto.port = UInt16.Parse(ipPort[1]);
            }
        }

        /// <summary>
        /// Runs only when call recovery is enabled; every second, onHandleRecallRecord writes
        /// mAutoRecallInfo to the database on a thread-pool thread. An existing timer object is
        /// reused.
        /// </summary>
        private void startRecallRecordTimer()
        {
            if (!DataManager.GetInstance().ClientConfigs.enableCallRecovery)
                return;

            log.Info("startRecallRecordTimer!");
            if (mRecallRecordTimer == null)
                mRecallRecordTimer = new Timer();
            mRecallRecordTimer.AutoReset = true;
            mRecallRecordTimer.Interval = 1000;
            mRecallRecordTimer.Enabled = true;
            mRecallRecordTimer.Elapsed += new ElapsedEventHandler(onHandleRecallRecord);
            mRecallRecordTimer.Start();
        }

        /// <summary>
        /// Stops and drops the timer, so the next start creates a new one.
        /// </summary>
        private void stopRecallRecordTimer()
        {
            log.Info("stopRecallRecordTimer!");
            if (mRecallRecordTimer != null)
            {
                mRecallRecordTimer.Stop();
                mRecallRecordTimer = null;
            }
        }
        /// <summary>
        /// Persists the current record under the lock, so a write does not interleave with updates
        /// made under the same lock.
        /// </summary>
        private void onHandleRecallRecord(object source, ElapsedEventArgs e)
        {
            lock (mAutoRecallLock)
            {
                log.Info("onHandleRecallRecord - " + JsonUtil.toJson(mAutoRecallInfo));
                GalvelioServiceFactory.getGalvelioService().dbUpdateAutoRecallInfo(mAutoRecallInfo);
            }
        }

        /// <summary>
        /// Stamps the record with the current time in ticks and the call's number, disconnect
        /// reason and state, clears mRecoveryingCall and writes it at once; meetingResume later
        /// measures elapsed time from mLastIncallTime.
        /// </summary>
        private void updateDBAutoRecallInfo(CallInfoManaged callInfo)
        {
            if (!DataManager.GetInstance().ClientConfigs.enableCallRecovery)
                return;

            lock (mAutoRecallLock)
            {
                mAutoRecallInfo.mLastIncallTime = DateTime.Now.Ticks;
                mAutoRecallInfo.mVcNumber = callInfo.vcNumber;
                mAutoRecallInfo.mDisconnectReason = callInfo.disconnectReason;
                mAutoRecallInfo.mRecoveryingCall = false;
                log.Info(string.Format("dbUpdateAutoRecallInfo - {0}", JsonUtil.toJson(callInfo)));
                mAutoRecallInfo.mCallState = callInfo.callState;
                GalvelioServiceFactory.getGalvelioService().dbUpdateAutoRecallInfo(mAutoRecallInfo);
            }
        }

        /// <summary>
        /// Reads the stored recovery record and redials its number if the last in-call stamp is
        /// recent and the call state or reason allows it.
        /// </summary>
        private void meetingResume()
        {
            log.Info("meetingResume!");
            if (!DataManager.GetInstance().ClientConfigs.enableCallRecovery)
                return;

            var recallInfo = GalvelioServiceFactory.getGalvelioService().dbGetAutoRecallInfo();
            if (recallInfo == null)
                return;
            lock (mAutoRecallLock)
            {
                mAutoRecallInfo = recallInfo;
            }

            // Both values are DateTime ticks, so the difference converts directly into a TimeSpan.
            TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - mAutoRecallInfo.mLastIncallTime);

            // Recovery needs a stamp at most two minutes old, a stored number and no recovery
            // already in progress; for example, 90 seconds gives TotalMinutes 1.5 and passes,
            // while 150 seconds gives 2.5 and fails.
            if (ts.TotalMinutes <= 2 && !string.IsNullOrEmpty(mAutoRecallInfo.mVcNumber)
                && !mAutoRecallInfo.mRecoveryingCall)
            {
                // Passes when the call was connected, or when it was not and
                // DBAutoRecallInfo.IsReCallReason accepts the stored disconnect reason.
                if (mAutoRecallInfo.mCallState == CallStateManaged.CALL_STATE_CONNECTED ||
                    (mAutoRecallInfo.mCallState != CallStateManaged.CALL_STATE_CONNECTED && DBAutoRecallInfo.IsReCallReason(mAutoRecallInfo.mDisconnectReason)))
                {
                    // The dial string is URL-encoded in GB2312, while DataManager keeps the raw
                    // number.
                    String callNumber = HttpUtility.UrlEncode(mAutoRecallInfo.mVcNumber, Encoding.GetEncoding("GB2312"));
                    DataManager.GetInstance().callNumber = mAutoRecallInfo.mVcNumber;
                    // Recovery redials as a plain audio-video call, not as a scheduled or
                    // anonymous meeting.
                    CallType = UIDialType.AudioVideo;
                    IsScheduledMeeetingControl = false;
                    CallSessionMode = UICallSessionMode.CallOnly;
                    mAnonymousCall = false;
                    PrepareToMakeCall(callNumber, false, true);
                    log.Info("recall-------------callNumber: " + mAutoRecallInfo.mVcNumber);
                    // Marking the record as recovering and saving it stops another meetingResume
                    // from redialing until updateDBAutoRecallInfo clears the flag; mRetryCount
                    // counts the attempts.
                    lock (mAutoRecallLock)
                    {
                        mAutoRecallInfo.mRetryCount++;
                        mAutoRecallInfo.mRecoveryingCall = true;
                        GalvelioServiceFactory.getGalvelioService().dbUpdateAutoRecallInfo(mAutoRecallInfo);
                    }
                }
                else
                {
                    log.Info("meetingResume Failed - CallState=" + mAutoRecallInfo.mCallState + ",Reason=" + mAutoRecallInfo.mDisconnectReason);
                }
            }
            else
            {
                log.Info("meetingResume Failed - ts.Minutes=" + ts.Minutes.ToString()
                    + ",mRecoveryingCall=" + mAutoRecallInfo.mRecoveryingCall.ToString()
                    + ",mVcNumber=" + mAutoRecallInfo.mVcNumber);
            }
        }
        /// <summary>
        /// In milliseconds; used both as the timer delay and as the popup's display time.
        /// </summary>
        private static readonly int CALLING_TIP_INTERVAL = 10000;
        /// <summary>
        /// Suppresses the calling tip until stopCallingTipTimer clears the flag.
        /// </summary>
        public void SetCurrentIsIncommintCall()
        {
            isIncommingCall = true;
        }
        /// <summary>
        /// One-shot: fires OnTimedCallingTipEvent 10 seconds after the first call unless an
        /// incoming call was flagged; while the timer exists, later calls do nothing, so the delay
        /// is not restarted.
        /// </summary>
        public void startCallingTipTimer()
        {
            if (isIncommingCall)
                return;

            if (callingTipTimer == null)
            {
                callingTipTimer = new Timer();
                callingTipTimer.Elapsed += new ElapsedEventHandler(OnTimedCallingTipEvent);
                callingTipTimer.Interval = CALLING_TIP_INTERVAL;
                callingTipTimer.AutoReset = false;
                callingTipTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; picks the call-session window, else the content-only
        /// window, and shows the maybeOffline text there for CALLING_TIP_INTERVAL.
        /// </summary>
        private void OnTimedCallingTipEvent(Object source, ElapsedEventArgs e)
        {
            Window win = null;
            if (mCallSessionWindow != null)
                win = mCallSessionWindow;
            else if (mContentOnlyWindow != null)
                win = mContentOnlyWindow;

            if (win == null)
                return;
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                popupNotify((string)Application.Current.FindResource("maybeOffline"), win, 180, CALLING_TIP_INTERVAL, null, 14, 0.8, false);
            }));

        }
        /// <summary>
        /// Disposes the timer so startCallingTipTimer can create a new one, and clears the
        /// incoming-call flag for the next call.
        /// </summary>
        public void stopCallingTipTimer()
        {
            if (callingTipTimer != null)
            {
                callingTipTimer.Stop();
                callingTipTimer.Close();
                callingTipTimer = null;
            }
            isIncommingCall = false;
        }

        /// <summary>
        /// Polls remote audio meters every 500 ms; the handler is attached only when the timer is
        /// first created, so a restart after stop does not add handlers.
        /// </summary>
        private void startSyncRemoteVolumeTimer()
        {
            if (mSyncRemoteVolumeTimer == null)
            {
                mSyncRemoteVolumeTimer = new Timer();
                mSyncRemoteVolumeTimer.Elapsed += new ElapsedEventHandler(onHandleSyncRemoteVolume);
            }
            mSyncRemoteVolumeTimer.AutoReset = true;
            mSyncRemoteVolumeTimer.Interval = 500;
            mSyncRemoteVolumeTimer.Enabled = true;
            mSyncRemoteVolumeTimer.Start();
        }

        /// <summary>
        /// Stops without disposing, so the same timer resumes on the next start.
        /// </summary>
        private void stopSyncRemoteVolumeTimer()
        {
            if (mSyncRemoteVolumeTimer != null)
                mSyncRemoteVolumeTimer.Stop();
        }

        /// <summary>
        /// Fetches the meters on the timer thread into audioMeterInfos, then asks the call-session
        /// window to redraw its volume display on the UI thread.
        /// </summary>
        private void onHandleSyncRemoteVolume(object source, ElapsedEventArgs e)
        {
            audioMeterInfos = GalvelioServiceFactory.getGalvelioService().GetRemoteAudioMeters();
            mAppDispatcher.BeginInvoke(new Action(() =>
            {
                if(CallSessionWindow!= null)
                {
                    CallSessionWindow.UpdateLayoutAudioValume();
                }
            }));
        }
        /// <summary>
        /// Shows a one-time share notice when the stream carries video content; once alreadyShow is
        /// true, further calls do nothing until something clears it.
        /// </summary>
        private void notifyShare()
        {
            if (StreamInfo != null && StreamInfo.hasContent && StreamInfo.hasVideoContent && StreamInfo.layoutInfos.Length != 0 && !alreadyShow)
            {
                // Uses the first content layout that has a remote name; the name is
                // Base64-decoded, the shareStart resource text is appended and the popup shows for
                // 3000 ms.
                foreach (var info in StreamInfo.layoutInfos)
                {
                    if (info.isContent && !string.IsNullOrEmpty(info.remoteName))
                    {
                        alreadyShow = true;
                        string userName = UICommons.Utils.DecodeBase64String(info.remoteName);
                        string showText = userName + (string)Application.Current.FindResource("shareStart");
                        Window win = null;
                        if (mCallSessionWindow != null)
                            win = mCallSessionWindow;
                        else if (mContentOnlyWindow != null)
                            win = mContentOnlyWindow;
                        getIntance().popupNotify(showText, win, 180, 3000, null, 14, 0.8, false);
                        break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Thin user32 P/Invoke wrappers.
    /// </summary>
    class NativeMethods
    {
        [DllImport("user32", EntryPoint = "SetForegroundWindow")]
        public static extern IntPtr SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32", EntryPoint = "ShowWindow")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32", EntryPoint = "OpenIcon")]
        public static extern bool OpenIcon(IntPtr hWnd);

        /// <summary>
        /// OpenIcon restores a minimized window, then ShowWindow with 9, the Win32 SW_RESTORE
        /// command, restores and shows it; the result returned is ShowWindow's.
        /// </summary>
        public static bool ShowMainWindow(IntPtr hWnd)
        {
            OpenIcon(hWnd);
            return ShowWindow(hWnd, 9);
        }
    }
}
