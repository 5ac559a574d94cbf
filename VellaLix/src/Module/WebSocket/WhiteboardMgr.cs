/*
 * Runs a whiteboard session over a WebSocket. A JSON state change with action "start" connects to
 * the given URL with a uid appended, and "stop" disconnects and notifies the callbacks. Once the
 * socket opens, the manager sends either a start request (when opened by self) or a get-pages
 * request. The START_STOP or PAGE_LIST reply reports the page size and then asks for the existing
 * lines. Line fragments that arrive in the next three seconds are cached and merged per line.
 * mLatestCommandToServer records each outgoing command so that later size replies do not trigger
 * another existing-lines request.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using VellaLix.Utils.Common;
using VellaLix.Utils;
using log4net;
using WinXYSDK;
using VellaLix.Service.Types;
using VellaLix.Module.RestAPI;


namespace VellaLix.Module.WebSocket
{
    /// <summary>
    /// Shape of the JSON carried in WhiteboardStateInfoManaged.data; only action and url are read
    /// here. Every member is optional, so absent fields deserialize as null.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class WhiteboardUrlData
    {
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public string action { get; set; }
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public string url { get; set; }
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public string ownerUri { get; set; }
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public string ownerName { get; set; }
    };

    /// <summary>
    /// Outgoing commands are posted through CurHandler, and incoming messages are routed by command
    /// type to the callbacks in mCallbacks.
    /// </summary>
    class WhiteboardMgr : WebSocketBase
    {
        private RestAPI.RestAPI mRestAPI;
        /// <summary>
        /// Written inside each posted send action just before Send; size replies compare it with
        /// GET_EXISTING_LINES to decide whether to open the board again.
        /// </summary>
        private WhiteboardCommandType mLatestCommandToServer;
        /// <summary>
        /// Chooses how GetCurrentUid builds the uid that is appended to the socket URL.
        /// </summary>
        private WinDeviceType mWinClientType;
        protected IWhiteboardMgrCallbacks mCallbacks = null;
        /// <summary>
        /// 标注客户端是setupApi调起的自己，还是被创会者等他人点击链接调起
        /// </summary>
        protected bool mIsOpenBySelf = false;

        /// <summary>
        /// One-shot timer that ends the window in which existing lines are cached; it is started by
        /// getExistingLines and stopped in its own tick.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer mLineCacheTimer;
        /// <summary>
        /// True from the existing-lines request until the timer tick; while it is set, draw-line
        /// replies are buffered per line instead of being forwarded at once.
        /// </summary>
        private bool mIsCacheLine = false;
        /// <summary>
        /// key of dict is lineid
        /// </summary>
        private Dictionary<string, List<DrawLineResponseData>> mCachedLineDict = new Dictionary<string, List<DrawLineResponseData>>();


        public WhiteboardMgr(RestAPI.RestAPI restAPI, IWhiteboardMgrCallbacks callbacks, WinDeviceType winClientType, String name = "")
            : base((String.IsNullOrEmpty(name)) ? typeof(WhiteboardMgr).Name : name)
        {
            // With no name given, the handler is named "websocket_WhiteboardMgr_Thread", which
            // matches the name passed to the base class.
            mDyncHandler = new Handler("websocket_" + ((String.IsNullOrEmpty(name)) ? typeof(WhiteboardMgr).Name : name) + "_Thread");
            mRestAPI = restAPI;
            mCallbacks = callbacks;
            mWinClientType = winClientType;

            mLineCacheTimer = new System.Windows.Threading.DispatcherTimer();
            // Three seconds is the whole caching window for the replay of existing lines.
            mLineCacheTimer.Interval = new TimeSpan(0, 0, 3);
            mLineCacheTimer.Tick += new System.EventHandler(mLineCacheTimer_Tick);
        }

        /// <summary>
        /// Stopping first makes the timer fire once. Lines whose end fragment never arrived are
        /// forwarded fragment by fragment without merging, and the cache is then emptied.
        /// </summary>
        private void mLineCacheTimer_Tick(object sender, EventArgs e)
        {
            mLineCacheTimer.Stop();

            mIsCacheLine = false;
            if (mCachedLineDict.Count > 0)
            {
                foreach (List<DrawLineResponseData> caches in mCachedLineDict.Values)
                {
                    foreach (DrawLineResponseData cache in caches)
                    {
                        mCallbacks.onWhiteboardLineDrawed(cache);
                    }
                }
            }
            mCachedLineDict.Clear();
        }

        #region call from WSAPIService
        public void onWhiteboardStateChanged(WhiteboardStateInfoManaged info, bool isOpenBySelf)
        {
            try
            {
                logger.Info(String.Format("onWhiteboardStateChanged data: {0}", info.data));
                // If action is missing, the Equals calls below throw and the catch only logs the
                // error.
                WhiteboardUrlData urlData = (WhiteboardUrlData)JsonUtil.toObject(info.data, typeof(WhiteboardUrlData));
                if (urlData.action.Equals("start", StringComparison.InvariantCultureIgnoreCase))
                {
                    mIsOpenBySelf = isOpenBySelf;
                    // The uid is joined with "&", so url must already hold a query string. For
                    // example, "…?room=5" becomes "…?room=5&uid=42@DESK" for a PC client whose
                    // profile id is 42.
                    String webSocketUrl = String.Format("{0}&uid={1}", urlData.url, GetCurrentUid());
                    connect(ResourceHelper.CreateUri(webSocketUrl));
                }
                else if (urlData.action.Equals("stop", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The socket is closed before the callbacks hear of the close, and the
                    // self-open flag is reset for the next start.
                    disconnect();
                    mCallbacks.onWhiteboardClosed();
                    mIsOpenBySelf = false;
                }
            }
            catch(Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// The first segment of a stroke carries the color and width and is never marked complete.
        /// </summary>
        public void startDrawing(string color, int width, List<Point> pointList)
        {
            CurHandler.postAction(() =>
            {
                mLatestCommandToServer = WhiteboardCommandType.DRAW_LINE;

                DrawLineRequestData drawLineData = new DrawLineRequestData(pointList, false, color, width);
                string commonJsonStr = drawLineData.ToJsonString();

                Send(commonJsonStr);
            });
        }

        /// <summary>
        /// Follow-up segments send an empty color and width 0; isComplete marks the last segment of
        /// the stroke.
        /// </summary>
        public void continueDrawing(List<Point> pointList, bool isComplete)
        {
            CurHandler.postAction(() =>
            {
                mLatestCommandToServer = WhiteboardCommandType.DRAW_LINE;

                DrawLineRequestData drawLineData = new DrawLineRequestData(pointList, isComplete, "", 0); ;
                string commonJsonStr = drawLineData.ToJsonString();

                Send(commonJsonStr);
            });
        }

        /// <summary>
        /// The request carries only the command type; callbacks learn of the clear when the server
        /// echoes CLEAR_ALL_LINES.
        /// </summary>
        public void clearAllLines()
        {
            CurHandler.postAction(() =>
            {
                mLatestCommandToServer = WhiteboardCommandType.CLEAR_ALL_LINES;

                CommandTypeMetaData commandTypeData = new CommandTypeMetaData();
                commandTypeData.type = (int)WhiteboardCommandType.CLEAR_ALL_LINES;
                string commonJsonStr = JsonUtil.toJson(commandTypeData);
                Send(commonJsonStr);
            });
        }
        #endregion

        #region Private function for sending messages
        /// <summary>
        /// This should be called after afer the connection is openned.
        /// </summary>
        private void openWhiteboard()
        {
            /// Must do the following process if self open.
            CurHandler.postAction(() =>
            {
                // Both branches end in a reply, START_STOP or PAGE_LIST, that reports the page
                // size and then calls getExistingLines.
                if (mIsOpenBySelf)
                {
                    /// 1. sent the start request to the server
                    StartOrStopData startDataStartData = new StartOrStopData();
                    // The start request fixes page "wb/0", a blank page type and the size string
                    // "1280x720".
                    startDataStartData.InitializeAsStartData("wb/0", (int)WhiteboardPageType.BLANK, "1280x720");

                    String dataToSend = JsonUtil.toJson(startDataStartData);
                    mLatestCommandToServer = WhiteboardCommandType.START_STOP;
                    Send(dataToSend);
                }
                else
                {
                    /// This "get pages" request is just for getting the screen resolution

                    CommandTypeMetaData commandTypeData = new CommandTypeMetaData();
                    commandTypeData.type = (int)WhiteboardCommandType.GET_PAGES;
                    string commonJsonStr = JsonUtil.toJson(commandTypeData);

                    mLatestCommandToServer = WhiteboardCommandType.GET_PAGES;
                    Send(commonJsonStr);
                }
            });
        }

        /// <summary>
        /// Its reply is not handled as such; the lines come back as DRAW_LINE messages, which the
        /// caching window collects.
        /// </summary>
        private void getExistingLines()
        {
            CurHandler.postAction(() =>
            {
                mLatestCommandToServer = WhiteboardCommandType.GET_EXISTING_LINES;

                CommandTypeMetaData commandTypeData = new CommandTypeMetaData();
                commandTypeData.type = (int)WhiteboardCommandType.GET_EXISTING_LINES;
                string commonJsonStr = JsonUtil.toJson(commandTypeData);

                // Set before Send so that fragments arriving right after the request are already
                // cached.
                mIsCacheLine = true;
                Send(commonJsonStr);

                mLineCacheTimer.Start();
            });
        }
        #endregion


        protected String GetCurrentUid()
        {
            String userIdReportedToWSS = String.Empty;

            if (mWinClientType == WinDeviceType.PC_CLIENT)
            {
                userIdReportedToWSS = String.Format("{0}@DESK", mRestAPI.loginData.userProfile.id);
            }
            else if (mWinClientType == WinDeviceType.BRUCE)
            {
                userIdReportedToWSS = mRestAPI.getProvision().uri;
            }
            else
            {
                userIdReportedToWSS = mRestAPI.getProvision().uri;
            }

            return userIdReportedToWSS;
        }


        #region process messages from server
        /// <summary>
        /// Replies without a url are ignored. After getExistingLines has run, a later START_STOP
        /// reply does not reopen the board or start a second caching window.
        /// </summary>
        private void processForStartStopResponse(String jsonStr)
        {
            StartOrStopData startStopData = WhiteboardJsonDataHelper.ConverterToStartOrStopData(jsonStr);
            if (startStopData != null && startStopData.url != null)
            {
                if (mLatestCommandToServer != WhiteboardCommandType.GET_EXISTING_LINES)
                {
                    int width = 0;
                    int height = 0;
                    startStopData.GetSize(out width, out height);
                    mCallbacks.onWhiteboardOpened(width, height);
                    getExistingLines();
                }
            }
        }

        /// <summary>
        /// Key joining author and stroke sequence. For example, uid "7@DESK" with seq 3 gives
        /// "7@DESK&amp;seq=3".
        /// </summary>
        private String GetLineId(string uid, int lineSeq)
        {
            return String.Format("{0}&seq={1}", uid, lineSeq);
        }

        /// <summary>
        /// Inside the caching window, fragments are grouped by line id and a whole line is
        /// forwarded once. Outside it, each fragment is forwarded as received.
        /// </summary>
        private void processForDrawLineResponse(String jsonStr)
        {
            if (mIsCacheLine)
            {
                Object tmp = JsonUtil.toObject(jsonStr, typeof(DrawLineResponseData));
                if (tmp != null)
                {
                    DrawLineResponseData drawResponse = tmp as DrawLineResponseData;
                    string lineId = GetLineId(drawResponse.id, drawResponse.seq);
                    // Fragments are appended in arrival order, which is the order their points are
                    // merged in.
                    if (mCachedLineDict.Keys.Contains(lineId))
                    {
                        mCachedLineDict[lineId].Add(drawResponse);
                    }
                    else
                    {
                        List<DrawLineResponseData> caches = new List<DrawLineResponseData>();
                        caches.Add(drawResponse);
                        mCachedLineDict.Add(lineId, caches);
                    }

                    // Type, id, seq and color come from the first fragment, and the points of all
                    // fragments are joined. For example, fragments with 4 and 2 points yield one
                    // line of 6. Removing the key lets a later stroke with the same id start a new
                    // list.
                    if (drawResponse.IsLineEnd())
                    {
                        List<DrawLineResponseData> lines = mCachedLineDict[lineId];
                        if (lines.Count > 0)
                        {
                            DrawLineResponseData drawCompleteResponse = new DrawLineResponseData();
                            drawCompleteResponse.type = lines[0].type;
                            drawCompleteResponse.id = lines[0].id;
                            drawCompleteResponse.seq = lines[0].seq;
                            drawCompleteResponse.c = lines[0].c;
                            List<WhiteboardPoint> pointList = new List<WhiteboardPoint>();
                            foreach (DrawLineResponseData response in lines)
                            {
                                pointList.AddRange(response.p);
                            }
                            drawCompleteResponse.p = pointList.ToArray();

                            mCallbacks.onWhiteboardLineDrawed(drawCompleteResponse);

                            mCachedLineDict.Remove(lineId);
                        }
                    }
                }
            }
            else
            {
                // Outside the window, a message that deserializes to null is dropped.
                Object tmp = JsonUtil.toObject(jsonStr, typeof(DrawLineResponseData));
                if (tmp != null)
                {
                    DrawLineResponseData val = tmp as DrawLineResponseData;
                    mCallbacks.onWhiteboardLineDrawed(val);
                }
            }
        }

        private void processForClearAllLinesResponse(String jsonStr)
        {
            // The message body is not read.
            mCallbacks.onWhiteboardAllLinesCleared();
        }

        /// <summary>
        /// Follows the same path as the start-stop reply, but without a url check; a null parse
        /// result is ignored.
        /// </summary>
        private void processForPageListResponse(String jsonStr)
        { 
            Object tmp = JsonUtil.toObject(jsonStr, typeof(PageListData));
            if (tmp != null)
            {
                PageListData pageListData = tmp as PageListData;
                if (mLatestCommandToServer != WhiteboardCommandType.GET_EXISTING_LINES)
                {
                    int width = 0;
                    int height = 0;
                    pageListData.GetSize(out width, out height);
                    mCallbacks.onWhiteboardOpened(width, height);
                    getExistingLines();
                }
            }
        }
        #endregion

        #region Implement WebSocket call backs
        protected override void onWebSocketOpenedHandle(object sender, EventArgs args)
        {
            // The socket being open is what starts the whiteboard handshake.
            openWhiteboard();
        }

        protected override void onWSDisconnectedHandle(WSError code, string reason)
        {
            // Reports a lost connection with the error code; the reason text is not passed on.
            WSConnectionStatus connectionStatus = new WSConnectionStatus(false, code, string.Empty);
            mCallbacks.onWhiteboardServerConnChanged(connectionStatus);
        }

        /// <summary>
        /// Empty messages are ignored, and GET_EXISTING_LINES, UNDO, REDO and GET_PAGES messages
        /// are received but not acted on. Exceptions are logged so that one bad message does not
        /// escape the receive handler.
        /// </summary>
        protected override void onWebSocketMessageReceived(object sender, WebSocket4Net.MessageReceivedEventArgs args)
        {
            try
            {
                logger.Info("onWebSocketMessageReceived: " + args.Message);
                if (String.IsNullOrEmpty(args.Message))
                    return;
                // The command type is parsed from the raw JSON before any typed parsing, and it
                // picks the handler.
                WhiteboardCommandType typeOfReceivedCommand = WhiteboardJsonDataHelper.ParseCommandType(args.Message);
                switch (typeOfReceivedCommand)
                {
                    case WhiteboardCommandType.START_STOP:
                        processForStartStopResponse(args.Message);
                        break;
                    case WhiteboardCommandType.DRAW_LINE:
                        processForDrawLineResponse(args.Message);
                        break;
                    case WhiteboardCommandType.CLEAR_ALL_LINES:
                        processForClearAllLinesResponse(args.Message);
                        break;
                    case WhiteboardCommandType.GET_EXISTING_LINES:
                        break;
                    case WhiteboardCommandType.UNDO:
                        break;
                    case WhiteboardCommandType.REDO:
                        break;
                    case WhiteboardCommandType.GET_PAGES:
                        break;
                    case WhiteboardCommandType.PAGE_LIST:
                        processForPageListResponse(args.Message);
                        break;
                }

            }
            catch (Exception e)
            {
                logger.Error(e.Message, e);
            }
        }

        protected override void onWebSocketDataReceived(object sender, WebSocket4Net.DataReceivedEventArgs args)
        {
            // Binary frames are only logged and never dispatched.
            logger.Info("onWebSocketMessageReceived: " + args.Data);
        }

        #endregion
    }
}
