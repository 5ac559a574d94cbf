/*
 * Reacts to events from the access server, the REST API layer and the native call engine by
 * updating the application's windows and the shared DataManager singleton. Most public callbacks
 * log on the calling thread and then queue the real work on mAppDispatcher, so window and state
 * changes run on the UI thread. Those private handlers read and write shared fields such as
 * mCallState, mAnonNeedCall, the window references, and DataManager's ActiveCallSession and
 * IncomingCallSession. Anonymous joining spans two events: a successful anonymous login sets
 * mAnonNeedCall, and the next connected access-server notification uses it to dial. Calls move
 * through dialed or connecting (a window opens), connected (an ActiveCallSession is created) and
 * disconnected (the session is cleared and windows close).
 */
using log4net;
using Microsoft.WindowsAPICodePack.Shell;
using Newtonsoft.Json;
using FenmeVex.Locator;
using FenmeVex.ViewModel;
using VellaLix.Module.DataCenter;
using VellaLix.Module.Log;
using VellaLix.Module.RestAPI;
using VellaLix.Module.WebSocket;
using VellaLix.Service;
using VellaLix.Service.Types;
using VellaLix.Utils.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using WinXYSDK;
using static GalaSoft.MvvmLight.Messaging.Messenger;

namespace FenmeVex {
    partial class AppUIState : IGalvelioServiceObserver, INativeMediaCallbacks, ILogUploaderCallbacks, IRestAPICallBacks, IDatabaseMgrCallbacks, IAccessMgrCallbacks, IWinXYSDKCallbacks, IWhiteboardMgrCallbacks, IAnnotationMgrCallbacks, IWinNetToolCallbacks {
        /// <summary>
        /// Applies server-pushed UI feature flags and branding. The JSON is parsed twice: once into
        /// an object map for the boolean flags and once into a string map for the logo URL and
        /// enterprise name. A key missing from the message leaves the matching DataManager value
        /// unchanged. For example, {"showLive":false} sets only ShowLive to false.
        /// </summary>
        public void onAccessServerUIStateNotify(string uiStateInfo) {
			log.Info("onAccessServerUIStateNotify  :" + uiStateInfo);
			// Parsing and every DataManager write are queued on the dispatcher, so they run on the
			// UI thread rather than the callback's thread.
			mAppDispatcher.BeginInvoke(new Action(() => {
				var infoAll = (Dictionary<string, object>)JsonUtil.toObject(uiStateInfo, typeof(Dictionary<string, object>));
				var infoBool = infoAll == null ? null : new Dictionary<string, bool>();
				// Only entries whose deserialized value is an actual bool are copied. A value sent
				// as the string "true" is dropped and its flag keeps its previous value. infoBool
				// stays null only when the first parse returns null.
				if (infoAll != null) foreach (var kv in infoAll) if (kv.Value is bool) infoBool[kv.Key] = (bool)kv.Value;
				if (infoBool != null) {
					if (infoBool.ContainsKey("showLive")) {
						DataManager.GetInstance().ShowLive = infoBool["showLive"];
					}
					if (infoBool.ContainsKey("showShareCenter")) {
						DataManager.GetInstance().ShowShareCenter = infoBool["showShareCenter"];
					}
					if (infoBool.ContainsKey("showJoinMeeting")) {
						DataManager.GetInstance().ShowJoinMeeting = infoBool["showJoinMeeting"];
					}
					if (infoBool.ContainsKey("showInviteMeeting")) {
						DataManager.GetInstance().ShowInviteMeeting = infoBool["showInviteMeeting"];
					}
					if (infoBool.ContainsKey("showHostMeeting")) {
						DataManager.GetInstance().ShowHostMeeting = infoBool["showHostMeeting"];
					}
					if (infoBool.ContainsKey("showScheduleMeeting")) {
						DataManager.GetInstance().ShowScheduleMeeting = infoBool["showScheduleMeeting"];
					}
					if (infoBool.ContainsKey("showCalendar")) {
					}
					if (infoBool.ContainsKey("showRecordInCall")) {
						DataManager.GetInstance().ShowRecordInCall = infoBool["showRecordInCall"];
					}
					if (infoBool.ContainsKey("showInviteCall")) {
						DataManager.GetInstance().ShowInviteCall = infoBool["showInviteCall"];
					}
					if (infoBool.ContainsKey("showWhiteboard")) {
						DataManager.GetInstance().ShowWhiteboard = infoBool["showWhiteboard"];
					}
					if (infoBool.ContainsKey("showImageShare")) {
						DataManager.GetInstance().ShowImageShare = infoBool["showImageShare"];
					}
					if (infoBool.ContainsKey("showUserName")) {
						DataManager.GetInstance().ShowUserName = infoBool["showUserName"];
					}
					if (infoBool.ContainsKey("showPassword")) {
						DataManager.GetInstance().ShowPassword = infoBool["showPassword"];
					}
					if (infoBool.ContainsKey("showMailbox")) {
						DataManager.GetInstance().ShowMailbox = infoBool["showMailbox"];
					}
					if (infoBool.ContainsKey("enableChangeName")) {
						DataManager.GetInstance().EnableChangeName = infoBool["enableChangeName"];
					}
					if (infoBool.ContainsKey("enableChangePassword")) {
						DataManager.GetInstance().EnableChangePassword = infoBool["enableChangePassword"];
					}
					if (infoBool.ContainsKey("enableChangeMail")) {
						DataManager.GetInstance().EnableChangeMail = infoBool["enableChangeMail"];
					}
					if (infoBool.ContainsKey("enableCreateLive")) {
						DataManager.GetInstance().EnableCreateLive = infoBool["enableCreateLive"];
					}
					if (infoBool.ContainsKey("enableCreateMeeting")) {
						DataManager.GetInstance().EnableCreateMeeting = infoBool["enableCreateMeeting"];
					}
					if (infoBool.ContainsKey("enableHrRecord")) {
						DataManager.GetInstance().EnableHrRecord = infoBool["enableHrRecord"];
					}
				}

				// The second pass reads string-valued keys only. It runs even when the first parse
				// returned null.
				var infoStr = (Dictionary<string, string>)JsonUtil.toObject(uiStateInfo, typeof(Dictionary<string, string>));
				if (infoStr != null) {
					if (infoStr.ContainsKey("customizedEnterpriseLogo4Desktop")) {
						DataManager.GetInstance().CustomizedEnterpriseLogoUrl = infoStr["customizedEnterpriseLogo4Desktop"];
					}
					if (infoStr.ContainsKey("customizedEnterpriseName")) {
						DataManager.GetInstance().BusinessName= infoStr["customizedEnterpriseName"];
					}
				}
			}), new object[0]);
        }

        /// <summary>
        /// Logs the status on the callback thread, then hands the whole reaction to the UI thread,
        /// because every branch of the handler touches windows.
        /// </summary>
        public void onAccessServerConnChanged(WSConnectionStatus status) {
            log.Info(string.Format("onAccessServerConnChanged isConnected: {0}, ErrorCode:{1},  LocalIP: {2}",
                            status.IsConnected, status.ErrorCode, status.LocalIP));
            mAppDispatcher.BeginInvoke(new Action(() => {
                onAccessServerConnChanged_priv(status);
            }), new object[0]);

        }

        /// <summary>
        /// On a lost connection it reports an unknown network to the service, tagged "WSCONN", and
        /// the error code decides the UI reaction. On reconnection it reports the local IP as
        /// ethernet, restores the connected hint, reapplies the site choice and starts any pending
        /// anonymous call.
        /// </summary>
        private void onAccessServerConnChanged_priv(WSConnectionStatus status) {
			if(!status.IsConnected) {
                GalvelioServiceFactory.getGalvelioService().notifyNetworkChanged("", NetworkTypeManaged.NETWORK_TYPE_UNKNOWN, "WSCONN");
                switch (status.ErrorCode) {
                    case WSError.E_NOERROR:
                        break;
                    // An invalid security key logs the user out to the login window: call and
                    // content windows close, the kick-out flag is set on MainControlWindow, and
                    // the main window is replaced by the login window.
                    case WSError.E_INVALIDATE_SECURITY_KEY:
                        CloseCallSessionWindow();
                        CloseContentRecvWindow();
                        MainControlWindow.SetKitoutFlag(true);
                        CloseMainControlWindow();
                        OpenLoginWindow();
                        break;
					// A login from another device does the same and also closes the host live
					// window. It then tells the login view model through onTickout.
					case WSError.E_LOGIN_FROM_OTHER_DEVICE:
						CloseHostLiveWindow();
						CloseCallSessionWindow();
						CloseContentRecvWindow();
						MainControlWindow.SetKitoutFlag(true);
						CloseMainControlWindow();
						OpenLoginWindow();
						// This cast relies on OpenLoginWindow, just above, having left
						// mLoginWindow set.
						LoginViewModel loginViewModel = (LoginViewModel)mLoginWindow.DataContext;						
						loginViewModel.onTickout();

						break;
                    default:
						//show network disconnect hint
						if (mMainCtlWindow != null) {
							mMainCtlWindow.setServerConnected(false);
						}
                        break;
                }
            } else {

                // The connected branch passes the local IP from the status to the service, with
                // the same "WSCONN" tag used for the disconnect report.
                GalvelioServiceFactory.getGalvelioService().notifyNetworkChanged(status.LocalIP, NetworkTypeManaged.NETWORK_TYPE_ETHERNET, "WSCONN");
				//show network connect hint
				if (mMainCtlWindow != null) {
					mMainCtlWindow.setServerConnected(true);
					// meetingResume runs only when the main window exists, together with the
					// connected hint.
					meetingResume();
				}
                // Chooses the server site. If the stored route info holds a site code keyed by the
                // logged-in user's name, that code is written into a forceSite JSON string as is.
                // Otherwise, unless an anonymous call is pending, an empty forceSite is sent.
                var route_conf = GalvelioServiceFactory.getGalvelioService().dbGetServerRouteInfo();
				if (route_conf.mUserSelectedSiteCode != null && getIntance().LoginUserInfo != null && route_conf.mUserSelectedSiteCode.ContainsKey(getIntance().LoginUserInfo.Name)) {
					GalvelioServiceFactory.getGalvelioService().SetJsonConfig("{\"forceSite\":\"" + route_conf.mUserSelectedSiteCode[getIntance().LoginUserInfo.Name] + "\"}");
				} else if (!mAnonNeedCall) {
                    //world zone go to auto selection.
                    GalvelioServiceFactory.getGalvelioService().SetJsonConfig("{\"forceSite\":\"" + string.Empty + "\"}");
                }
                // Consumes the pending anonymous call exactly once. The flag is cleared before
                // dialing, so a later reconnect does not dial again. The call is set to
                // audio-video, non-scheduled, call-only mode, then mAnonCodeStr is dialed.
                if (mAnonNeedCall) {
                    mAnonymousCall = true;
                    mAnonNeedCall = false;
                    CallType = UIDialType.AudioVideo;
                    IsScheduledMeeetingControl = false;
                    CallSessionMode = UICallSessionMode.CallOnly;
                    //if srv connection is lost & retry success reset UICallSessionMode to CallOnly
                    getIntance().PrepareToMakeCall(mAnonCodeStr, false, true);
                }
            }
        }

		/// <summary>
		/// Interface member with an empty body; inspection events are ignored.
		/// </summary>
		public void onAccessServerInspection(bool start, string inspectionid) {
			
		}

		public void onRestLoginResult(object resp, RestAPIResults result) {
            mLoginResponse = resp as LoginResponse;
            log.Info(string.Format("---onLoginResult--- RestAPIResults: {0}, mAnonymousLogin:{1}", result, mAnonymousLogin.ToString()));
            mAppDispatcher.BeginInvoke(new Action(() => {
                if(result==RestAPIResults.NoError)
                {
                    mIsLoginSuccessed = true;
                    var outgoingdefaultnemo = mLoginResponse?.userProfile.id + "@DESK";
                    GalvelioServiceFactory.getGalvelioService().restGetDefaultSite(outgoingdefaultnemo);
                }
                if (mAnonymousLogin) onRestAnonLoginResult_priv(result);
                else onRestLoginResult_priv(result);
            }), new object[0]);
        }

        /// <summary>
        /// A successful normal login hides the login window and opens the main window, unless the
        /// upgrade window is currently active. The login view model and window receive the result
        /// whether or not it succeeded.
        /// </summary>
        private void onRestLoginResult_priv(RestAPIResults result) {
            if (result == RestAPIResults.NoError) {
                mLoginWindow.Hide();
				var isUpgrading = false;
				if (mUpgradeWindow != null)
					isUpgrading = mUpgradeWindow.IsActive;
				if (!isUpgrading) {
					OpenMainControlWindow();
				}
            }

            // This runs for failures too, so the login window can show the error after it stays
            // visible.
            LoginViewModel loginViewModel = (LoginViewModel)mLoginWindow.DataContext;
            loginViewModel.onLoginResult(result);
            mLoginWindow.onLoginResult();
        }

        /// <summary>
        /// A successful anonymous login does not dial here. It only hides the login window and sets
        /// mAnonNeedCall, which onAccessServerConnChanged_priv uses once the access server reports
        /// connected. A failure shows the anonymous error hint with true.
        /// </summary>
        private void onRestAnonLoginResult_priv(RestAPIResults result) {
            if (result == RestAPIResults.NoError) {
                mLoginWindow.Hide();
                mAnonNeedCall = true;
            } else {
                SetAnonymousCallErrorHint(true);
            }
        }

        /// <summary>
        /// Interface member with an empty body; logout results are ignored here.
        /// </summary>
        public void onRestLogoutResult(RestAPIResults result) {

        }

        /// <summary>
        /// Interface member with an empty body; license activation results are ignored.
        /// </summary>
        public void onRestLicenseActiveResult(object resp, RestAPIResults result) {

        }

        /// <summary>
        /// Applies a new profile on the UI thread. It stores the security key, profile, device and
        /// enterprise flag; record settings are visible only to enterprise users. It reloads app
        /// settings keyed by the profile id and notifies MainControlWindow. The logged milliseconds
        /// are counted from a local-time 1970-01-01.
        /// </summary>
        public void onRestUserProfileChanged(UserProfile userProfile, bool isEnterprise, UserDevice userDevice, string secureKey) {
            log.Info(string.Format("onRestUserProfileChanged id: {0}, profilePicture: {1}, TotalMilliseconds: {2}, passwordExpireTime: {3}, roundPicture: {4}",
                userProfile.id, userProfile.profilePicture, (DateTime.Now.Subtract(DateTime.Parse("1970-1-1"))).TotalMilliseconds, userProfile.passwordExpireTime, userProfile.roundPicture));
            mAppDispatcher.BeginInvoke(new Action(() => {
                SecurityKey = secureKey;
                UserProfile = userProfile;
                mUserDevice = userDevice;
                mUserInEnterprise = isEnterprise;
                DataManager.GetInstance().RecordSettingVisible = mUserInEnterprise;
                mDisplayName = userDevice.displayName;
                mAppSettngsInfo = GalvelioServiceFactory.getGalvelioService().dbGetAppSettings(userProfile.id.ToString());
                MainControlWindow.onUserProfileChanged(userProfile);
                //check if password expired
                log.Info(string.Format("onRestUserProfileChanged PasswordEnhancementMode:{0}, PasswordExpiredDays: {1}", PasswordEnhancementMode.ToString(), DataManager.GetInstance().PasswordExpiredDays));
                // The countdown window opens only when password enhancement mode is on and 1 to 15
                // days remain. For example, 15 opens it, while 0 or 16 does not.
                if (PasswordEnhancementMode && (DataManager.GetInstance().PasswordExpiredDays <= 15 && DataManager.GetInstance().PasswordExpiredDays > 0)) {
                    OpenPasswordExpiredCountDownWindow();
                }
            }), new object[0]);
        }

        /// <summary>
        /// Only logs the change type; the device is not used.
        /// </summary>
        public void onAccessServerUserDeviceChanged(DeviceUpdateOp type, UserDevice device) {
            log.Info(string.Format("onUserDeviceChanged type: {0}", type.ToString()));
        }

        /// <summary>
        /// Interface member with an empty body.
        /// </summary>
        public void onRestGalvelioNumberChanged(string number, RestAPIResults result) {

        }

        /// <summary>
        /// Failed results are dropped before dispatch, so the current device list keeps its
        /// previous contents.
        /// </summary>
        public void onRestUserDeviceListChanged(List<UserDevice> devices, RestAPIResults result) {
            log.Info(string.Format("onRestUserDeviceListChanged RestAPIResults: {0}", result));
            if (result != RestAPIResults.NoError) return;
            mAppDispatcher.BeginInvoke(new Action(() => {
                onUserDeviceListChanged_priv(devices);
            }), new object[0]);
        }

        /// <summary>
        /// Rebuilds the shared device list in place instead of replacing the object. A null or
        /// empty list leaves it empty.
        /// </summary>
        private void onUserDeviceListChanged_priv(List<UserDevice> deviceList) {
            mUserDeviceList.Clear();
            if (deviceList?.Count > 0) {
                foreach (UserDevice d in deviceList) {
                    mUserDeviceList.Add(d);
                }
            }
        }

        /// <summary>
        /// The first room becomes CloudMeetingRoom, and a null or empty list keeps the previous
        /// room. MainControlWindow is notified even when the result is an error.
        /// </summary>
        public void onRestCloudMeetingListChanged(List<CloudMeetingRoom> rooms, RestAPIResults result) {
            log.Info(string.Format("onCloudMeetingListChanged RestAPIResults: {0}", result));
            mAppDispatcher.BeginInvoke(new Action(() => {
                if (rooms != null && rooms.Count > 0)
                {
                    CloudMeetingRoom = rooms[0];
                }
                MainControlWindow.onCloudMeetingListChanged(rooms, result);
            }), new object[0]);
        }

        /// <summary>
        /// Pulls a caller number out of the native call's append text. It only looks when
        /// "caller_number" is found after position 0; a match at index 0 or no match returns an
        /// empty string. It prefers the first run of digits, dots or '#' that follows a hyphen,
        /// without the hyphen, and otherwise takes the first such run anywhere. For example,
        /// "x;caller_number=-123#" gives "123#", and "a caller_number=456" gives "456".
        /// </summary>
        private string GetCallerNumber(string append) {
            if (append.IndexOf("caller_number") > 0) {
                MatchCollection ms = Regex.Matches(append, "-[0-9.#]+");
                if (ms != null && ms.Count > 0) {
                    return ms[0].Value.Substring(1);
                } else {
                    ms = Regex.Matches(append, "[0-9.#]+");
                    if (ms != null && ms.Count > 0) {
                        return ms[0].Value;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Routes a call-URL lookup result to the handler for its call type, after closing any open
        /// mNotify popup on the UI thread.
        /// </summary>
        public void onRestCallUrlInfo(CallInfoType type, CallUrlInfoResponse urlInfo, RestAPIResults result) {
            if (urlInfo == null)
                log.Info(string.Format("onRestCallUrlInfo type:{0},result:{1},urlInfo: NULL", type.ToString(), result.ToString()));
            else
                log.Info(string.Format("onRestCallUrlInfo type:{0},result:{1},urlInfo:{2}", type.ToString(), result.ToString(), urlInfo == null ? "NULL" : urlInfo.ToString()));

            mAppDispatcher.BeginInvoke(new Action(() => {
                if (mNotify != null) {
                    mNotify.Close();
                }

                switch (type) {
                    case CallInfoType.NORMAL:
                        onCallUrlInfo_priv(urlInfo, result);
                        break;
                    // For an incoming call, a failed or empty lookup is turned into a usable one
                    // so the incoming-call UI still appears. A null urlInfo is rebuilt from the
                    // native call info, and the result is forced to NoError. This happens only
                    // while IsIncomingCall is set and an IncomingCallSession exists.
                    case CallInfoType.INCOMING:
						{
							CallSession callSession = DataManager.GetInstance().IncomingCallSession;
							if ((result != RestAPIResults.NoError || urlInfo == null) && IsIncomingCall && callSession != null) {
								if (urlInfo == null) {
									urlInfo = new CallUrlInfoResponse();
									urlInfo.number = GetCallerNumber(callSession.mCallInfoManaged.append);
									urlInfo.callUrl = callSession.mCallInfoManaged.remoteURI;
									urlInfo.displayName = callSession.mCallInfoManaged.remoteName;
									urlInfo.numberType = callSession.mCallInfoManaged.remoteDeviceType;
								}
								// The result is reset even when urlInfo was not null, so a
								// returned but failed info is treated as successful.
								result = RestAPIResults.NoError;
							}
							onIncomingCallUrlInfo_priv(urlInfo, result);
						}
                        break;
                    case CallInfoType.ANONYMOUS:
                        onAnonymousCallUrlInfo_priv(urlInfo, result);
                        break;
                    default:
                        log.Info(string.Format("onRestCallUrlInfo type: {0}", type.ToString()));
                        break;
                }
            }), new object[0]);
        }

        /// <summary>
        /// Closes the meeting-manager and quiz windows, then delivers the info to whichever surface
        /// owns the connected call: first the call session window, then the content-only view
        /// model. If there is no connected call, it goes to the main window.
        /// </summary>
        private void onCallUrlInfo_priv(CallUrlInfoResponse urlInfo, RestAPIResults result) {
            CloseMeetingManagerWindow();
            CloseQuizTipWindow();
            CloseQuizWindow();

            if (mCallSessionWindow != null && mCallState == CallStateManaged.CALL_STATE_CONNECTED) {
                mCallSessionWindow.onCallUrlInfo(urlInfo, result);
            } else if (mContentOnlyWindow != null && mCallState == CallStateManaged.CALL_STATE_CONNECTED) {
                ContentOnlyViewModel vm = (ContentOnlyViewModel)mContentOnlyWindow.DataContext;
                vm.onCallUrlInfo(urlInfo, result);
            } else {
                MainControlWindow.onCallUrlInfo(urlInfo, result);
            }
        }

        /// <summary>
        /// Shows an incoming call. SelectedDevice is built from the info with deviceId turned into
        /// a string. If the main window is showing and no content-only or meeting-manager window is
        /// open, the call session window opens itself and rings. If the main window is hidden, a
        /// call is active, or a meeting manager is open, DataManager receives the info and ringing
        /// starts. Any other case, such as a shown main window with a content-only window and no
        /// active call, does nothing and does not ring.
        /// </summary>
        private void onIncomingCallUrlInfo_priv(CallUrlInfoResponse info, RestAPIResults result) {
            if (info == null) {
                log.Info("onIncomingCallUrlInfo_priv info is null");
                return;
            }
            SelectedDevice = new DeviceInfo(string.Format("{0}", info.deviceId),
                                            info.displayName, info.number, info.avatar, info.numberType, "", false);
			CallSession currentCallSession = DataManager.GetInstance().ActiveCallSession;
			if (ClientWindowStat == ClientWindowState.MainwindowShow && mContentOnlyWindow == null && mMeetingManagerWindow == null) {
				if (mMainCtlWindow != null) mMainCtlWindow.Hide();
                OpenCallSessionWindow();
                mCallSessionWindow.onIncomingCallUrlInfo(info, result);
                //stay on meeting window wait user start call
                StartPlayRing();
            } else if (ClientWindowStat == ClientWindowState.MainwindowHide || DataManager.GetInstance().ActiveCallSession != null || mMeetingManagerWindow != null) {
				if (mMainCtlWindow != null) mMainCtlWindow.Hide();
                DataManager.GetInstance().onIncomingCallUrlInfo(info, result);

                //dispatch incoming call ringing by window
                StartPlayRing();
            }
        }

        /// <summary>
        /// Only numbers of type "CONFERENCE" or "GALVELIO" may be joined anonymously; any other
        /// type shows the error hint. A null urlInfo skips the type check. It is forwarded only to
        /// a connected call window; otherwise it falls through to the error hint.
        /// </summary>
        private void onAnonymousCallUrlInfo_priv(CallUrlInfoResponse urlInfo, RestAPIResults result) {
            string liveType = "CONFERENCE";
            string subLiveType = "GALVELIO";
            if (urlInfo != null && (!liveType.Equals(urlInfo.numberType) && !subLiveType.Equals(urlInfo.numberType))) {
                //only conference and galvelio call could join anonymous
                SetAnonymousCallErrorHint(false);
            } else if (mCallSessionWindow != null && mCallState == CallStateManaged.CALL_STATE_CONNECTED) {
                mCallSessionWindow.onCallUrlInfo(urlInfo, result);
            } else if (result == RestAPIResults.NoError && mCallSessionWindow == null && mCallState != CallStateManaged.CALL_STATE_CONNECTED && urlInfo != null) {
                DataManager.GetInstance().onCallUrlInfo(urlInfo, CallType, result);
            } else {
                SetAnonymousCallErrorHint(false);
            }
        }

        /// <summary>
        /// Logs the password check result and queues its handling on the UI thread.
        /// </summary>
        public void onRestValidatePasswordResult(RestAPIResults result) {
            log.Info("onValidatePasswordResult RestAPIResults: " + result);
            mAppDispatcher.BeginInvoke(new Action(() => {
                onValidatePasswordResult_priv(result);
            }), new object[0]);
        }

        /// <summary>
        /// On success, the window that matches CallType is told the password was accepted. On
        /// failure, the view model's return value decides what happens. If it returns true, the
        /// call windows stay open. If it returns false, or no matching window exists, both call
        /// windows close and the main window reopens.
        /// </summary>
        private void onValidatePasswordResult_priv(RestAPIResults result) {
            if (result == RestAPIResults.NoError) {
                if (CallType == UIDialType.AudioVideo && mCallSessionWindow != null) {
                    ViewModelLocator.Instance.CallSessionVM.onPasswordResult(true);
                } else if (CallType == UIDialType.ContentOnly && mContentOnlyWindow != null) {
                    ((ContentOnlyViewModel)mContentOnlyWindow.DataContext).onPasswordResult(true);
                }
            } else {
                bool continueInput = true;
                if (CallType == UIDialType.AudioVideo && mCallSessionWindow != null) {
                    continueInput = !ViewModelLocator.Instance.CallSessionVM.onPasswordResult(false);
                } else if (CallType == UIDialType.ContentOnly && mContentOnlyWindow != null) {
                    continueInput = !((ContentOnlyViewModel)mContentOnlyWindow.DataContext).onPasswordResult(false);
                }
                if (continueInput) {
                    CloseCallSessionWindow();
                    CloseContentRecvWindow();
                    OpenMainControlWindow();
                }
            }
        }

        /// <summary>
        /// A null info is dropped. Otherwise the state, reason, VC number and meeting id are copied
        /// into a new CallInfoPureManaged on the callback thread, and only that copy and the index
        /// cross to the UI thread.
        /// </summary>
        public void onCallStateUpdated(CallStateChangedInfoManaged info) {
            if (info == null) {
                log.Info("onCallStateUpdated info is null");
                return;
            }
            log.Info(string.Format("onCallStateChange state: {0}, callIndex: {1}", info.state.ToString(), info.callIndex));
            CallInfoPureManaged callInfo = new CallInfoPureManaged();
            callInfo.callState = info.state;
            callInfo.disconnectReason = info.reason;
            callInfo.vcNumber = info.vcnumber;
            callInfo.meetingId = info.meetingId;
            log.Info(string.Format("CallInfoPureManaged is:{0}",JsonUtil.toJson(callInfo)));
            mAppDispatcher.BeginInvoke(new Action(() => {
                onCallStateUpdated_priv(info.callIndex, callInfo);
            }), new object[0]);
        }

        /// <summary>
        /// mCallState follows only the active call, or any call when none is active. Events for
        /// other call indexes still run through the switch below.
        /// </summary>
        private void onCallStateUpdated_priv(int callIndex, CallInfoPureManaged callInfo) {
            CallSession currentCallSession = DataManager.GetInstance().ActiveCallSession;
            if (currentCallSession != null && currentCallSession.mCallIndex != callIndex) {
                log.Info("active call session is not null or callIndex is not active call index ");
            } else {
                mCallState = callInfo.callState;
            }

            switch (callInfo.callState) {
                case CallStateManaged.CALL_STATE_DISCONNECTED:
                case CallStateManaged.CALL_STATE_DISCONNECTING:
                    {
                        // A disconnect clears the scheme password and topic. It stops ringing for
                        // the incoming call, and a call with a VC number stops the recall timer
                        // and saves recall info. If an active call exists with a different index,
                        // the handler stops there and leaves the windows alone.
                        log.Info(string.Format("Call DISCONNECTED : CALL_STATE_DISCONNECTED,mCallState:{0},callIndex:{1}", mCallState, callIndex));
						SchemeCallHasPwd = false;
						SchemeCallPwd = string.Empty;
						getIntance().Topic = string.Empty;
						if (callIndex == DataManager.GetInstance().IncomingCallSession?.mCallIndex) {
							StopPlayRing();
						}
                        if (mIncomingCallWindow != null && callIndex == DataManager.GetInstance().IncomingCallSession.mCallIndex) CloseIncomingCallWindow();
                        if (mCallType == UIDialType.ContentOnly && mCallSessionWindow != null) CloseCallSessionWindow();
                        if (!string.IsNullOrEmpty(callInfo.vcNumber)) {
							stopRecallRecordTimer();
							updateDBAutoRecallInfo(callInfo);
						}
                        if (currentCallSession != null) {
                            if (callIndex != currentCallSession.mCallIndex) {
                                log.Info("onCallStateChange disconnect callIndex: " + callIndex);
                                break;
                            }
                            DataManager.GetInstance().ActiveCallSession = null;
                            StopPlayRing();
                        } else if (callIndex > 0) { //maybe hang up while incoming call
                            StopPlayRing();
						}
						CloseContentSendWindow();
						String err = callInfo.disconnectReason;
                        // Each window closes only when its view model's reset returns true for the
                        // disconnect reason.
                        if (mCallSessionWindow != null && ViewModelLocator.Instance.CallSessionVM.reset(err)) {
                            CloseCallSessionWindow();
                        }
                        if (mContentOnlyWindow != null && ((ContentOnlyViewModel)mContentOnlyWindow.DataContext).reset(err)) {
                            CloseContentRecvWindow();
                        }
                        // When only the meeting-manager window is left, it is kept and the rest of
                        // the disconnect handling is skipped.
                        if (mCallSessionWindow == null && mContentOnlyWindow == null && mMeetingManagerWindow != null)
                        {
                            //in crossdomain scene, only mCallSessionWindow is activated, but when exit from another domain, mMeetingManagerWindow cann't disappeared
                            break;
                        }
                        CloseMeetingManagerWindow();
                        // The app exits after a normal hang-up ("STATUS_OK") only when it was set
                        // to quit after the call, and it is neither an online startup nor a scheme
                        // auto-login.
                        if (err.Equals("STATUS_OK") && !IsOnlineStartup && mQuitWhenCallFinish && !IsSchemeCallAutoLogin) {
                            Application.Current.Shutdown();
                        }
                        break;
                    }

                // Dialing or connecting hides the main and login windows, records the call index,
                // and opens the call or content-only window according to CallType. onCalling is
                // sent only for outgoing calls, because incoming ones are already filled in from
                // the incoming-call path.
                case CallStateManaged.CALL_STATE_CONNECTING:
                case CallStateManaged.CALL_STATE_DIALED:
				
					//according to workshop, should hide meeting manager window when dialed.
					CloseMeetingManagerWindow();
					if (mMainCtlWindow != null) mMainCtlWindow.Hide();
					if (LoginWindow != null) {
                        LoginWindow.Hide();
                    }
                    CallIndex = callIndex;
                    if (CallType == UIDialType.AudioVideo) {
                        OpenCallSessionWindow();
                        if (!IsIncomingCall) mCallSessionWindow.onCalling(callIndex, SelectedDevice);
                    } else if (CallType == UIDialType.ContentOnly) {
                        OpenContentRecvWindow(false);
                        if (!IsIncomingCall) ((ContentOnlyViewModel)mContentOnlyWindow.DataContext).onCalling(callIndex, SelectedDevice);
                    }
                    break;
                // Connecting clears local content sharing, stops ringing, and replaces
                // ActiveCallSession with a new session for this index. The index is not compared
                // with the previous session.
                case CallStateManaged.CALL_STATE_CONNECTED:
                    DataManager.GetInstance().SharingLocalContent = false;
                    StopPlayRing();
                    DataManager.GetInstance().ActiveCallSession = new CallSession(callInfo, callIndex);
                    if (CallType == UIDialType.AudioVideo) {
						// Calls with a VC number save recall info and start the recall record
						// timer; the disconnect branch stops it.
						if (!string.IsNullOrEmpty(callInfo.vcNumber)) {
							updateDBAutoRecallInfo(callInfo);
							startRecallRecordTimer();
						}
                        log.Info("---UI--- InCallVideoMute:" + DataManager.GetInstance().InCallVideoMute.ToString() + ", NoCameraAvailable: " + DataManager.GetInstance().NoCameraAvailable.ToString());
                        CallMeetingId = callInfo.meetingId;  //only hr call will return meetingId
                        // Video goes out muted when the user muted it or no camera exists.
                        // Otherwise video is unmuted and CAMERA1 starts.
                        if (DataManager.GetInstance().InCallVideoMute || DataManager.GetInstance().NoCameraAvailable) {
                            GalvelioServiceFactory.getGalvelioService().SetVideoMute(DataManager.GetInstance().ActiveCallSession.mCallIndex, true);
                        } else {
                            GalvelioServiceFactory.getGalvelioService().SetVideoMute(DataManager.GetInstance().ActiveCallSession.mCallIndex, false);
                            GalvelioServiceFactory.getGalvelioService().StartCamera(VideoCaptureOrdinalManaged.CAMERA1);
                        }

						// The call window receives the toolbar, timer and connected notice only
						// when it exists and is visible.
						if(mCallSessionWindow != null && mCallSessionWindow.IsVisible) {
							mCallSessionWindow.ShowToolBar();
							mCallSessionWindow.StartTimer();
							mCallSessionWindow.onCallConnected(callIndex, callInfo.vcNumber, SelectedDevice);
						}						        

                    } else if (CallType == UIDialType.ContentOnly) {
                        if (mContentOnlyWindow != null) {
                            mContentOnlyWindow.ShowToolBar();
                            mContentOnlyWindow.StartTimer();
                            ((ContentOnlyViewModel)mContentOnlyWindow.DataContext).onCallConnected(callIndex, callInfo.vcNumber);
                        }
                    }
                    if (LoginWindow != null) {
                        LoginWindow.Hide();
                    }

                    break;
                // Any other state is only logged as a warning.
                default:
                    log.Warn("receive invalid call state " + mCallState);
                    break;
            }
        }

        /// <summary>
        /// A null info is dropped on the callback thread. Otherwise handling moves to the UI
        /// thread.
        /// </summary>
        public void onPictureSharingStateChanged(ContentStateInfoManaged contentStateInfo) {
            if (contentStateInfo == null) {
                log.Warn("onContentStateChange: contentStateInfo is null.");
                return;
            }
            log.Info("onContentStateChange contentState:" + contentStateInfo.contentState.ToString());
            mAppDispatcher.BeginInvoke(new Action(() => {
                onContentStateChange_priv(contentStateInfo);
            }), new object[0]);
        }

        /// <summary>
        /// Switches windows for picture-content sending, receiving, or anything else, which is
        /// treated as content stopped.
        /// </summary>
        private void onContentStateChange_priv(ContentStateInfoManaged contentStateInfo) {
            // While sending, the receiving views step aside: a normal call hides the content
            // window and minimizes the call window, and a content-only call minimizes its window.
            // The send window is closed and reopened so each send gets a fresh one.
            if (contentStateInfo.contentState == ContentStateManaged.CONTENT_STATE_SENDING) {
                if (CallType != UIDialType.ContentOnly) {
                    if (mContentOnlyWindow != null) mContentOnlyWindow.Hide();
                    if (mCallSessionWindow != null) mCallSessionWindow.MinimizeWindow();
                } else mContentOnlyWindow.MinimizeWindow();//content only scene
                CloseContentSendWindow();
                OpenContentSendWindow();
            } else if (contentStateInfo.contentState == ContentStateManaged.CONTENT_STATE_RECVING) {
                CloseContentSendWindow();
                if (CallType != UIDialType.ContentOnly) {
                    IsRecvImageContent = true;
                    InsertContentElemt(mStreamInfo);
                } else {
                    OpenContentRecvWindow(false);
                    ((ContentOnlyViewModel)mContentOnlyWindow.DataContext).onContentRecving(contentStateInfo.contentState == ContentStateManaged.CONTENT_STATE_RECVING);
                }
            } else {
                // Any other state clears the content. A normal call empties the content frame,
                // restores the video layout and hides the content window; a content-only call only
                // clears the image.
                if (CallType != UIDialType.ContentOnly) {
                    IsRecvImageContent = false;
                    if (mCallSessionWindow != null) {
                        ((CallSessionViewModel)CallSessionWindow.DataContext).ClearContentFrame();
                        mCallSessionWindow.onVideoLayoutChanged(mStreamInfo);
                    }
                    if (mContentOnlyWindow != null) mContentOnlyWindow.Hide();
                } else if (mContentOnlyWindow != null) {
                    ((ContentOnlyViewModel)mContentOnlyWindow.DataContext).clearContentImage();
                }
            }
        }


        /// <summary>
        /// Interface member with an empty body; signalling message requests are ignored.
        /// </summary>
        public void onCallMsgSendRequest(SigMsgInfoManaged info, bool isSurv) {

        }

        /// <summary>
        /// Interface member with an empty body.
        /// </summary>
        public void onWhiteboardStateChanged() {

        }

        /// <summary>
        /// Interface member with an empty body; video source requests are ignored.
        /// </summary>
        public void onVideoSourceRequested(VideoStreamRequestInfoManaged info) {

        }
    }

}
