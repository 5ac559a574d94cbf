/*
 * Shows a shared whiteboard window where the local user draws on an InkCanvas and lines from other
 * participants are replayed. Mouse handlers convert the pointer path to points on a 0–1000 grid of
 * the canvas, batch them in fours, and send them through the Galvelio service: first a line start,
 * then continuations, then a completed flag when the stroke or eraser drag ends. Incoming lines
 * arrive through onWhiteboardLineDrawed and are keyed by sender id and sequence number. Each takes
 * its colour and width from the message that defines them, and is either appended to a tagged
 * stroke or, when white, used as an eraser path. While the capture toolbar reports a pause, every
 * outgoing start, continuation and clear is queued as DrawData and replayed in order when the
 * pause ends.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using log4net;
using VellaLix.Module.WebSocket;
using VellaLix.Service;
using FenmeVex.Controls.UserControl;
using FenmeVex.ViewModel;
using FenmeVex.View;
namespace FenmeVex.View
{
    public partial class WhiteboardWindow : Window
    {
        /// <summary>
        /// One outgoing whiteboard operation held back while the toolbar is paused. SetPauseState
        /// replays it in one of three ways: a clear when isClearWhiteBord is set, a line start when
        /// colorStr is non-empty, and otherwise a continuation.
        /// </summary>
        private class DrawData
        {
            /// <summary>
            /// Colour string for a line start; left null for continuations, which is how
            /// SetPauseState tells the two apart on replay.
            /// </summary>
            public string colorStr;
            /// <summary>
            /// Pen width for a line start, cast to int when replayed.
            /// </summary>
            public double width;
            /// <summary>
            /// Passed as the completed flag of a continuation; true for the last batch of a stroke
            /// or eraser drag.
            /// </summary>
            public bool isCompleted;
            /// <summary>
            /// When set, the entry replays as a whiteboard clear and its other fields are ignored.
            /// </summary>
            public bool isClearWhiteBord;

            /// <summary>
            /// Points on the 0–1000 grid, as produced by ConvertToRatioPoint.
            /// </summary>
            public List<Point> pointDataList = new List<Point>();

            public DrawData()
            {
                this.isClearWhiteBord = false;
            }
        }

        /// <summary>
        /// Logger named after the window class, used for undefined incoming lines and for stopping
        /// without a valid call index.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(WhiteboardWindow).Name);

        /// <summary>
        /// Eraser diameter, applied both to the local eraser shape and to the width sent in the
        /// eraser's line start.
        /// </summary>
        private const int ERASER_WIDTH = 25;
        private const int PENCIL_WIDTH = 2;
        private const int HIGHLIGHTER_WIDTH = 15;

        /// <summary>
        /// Property key used to tag strokes built from server data with their line id.
        /// DrawLineByPointsFromServer finds strokes to extend by this tag, and
        /// inkCanvas_StrokeCollected uses its absence to recognise strokes drawn locally.
        /// </summary>
        private Guid mlinePropertyid = new Guid("10B8A7E4-AE32-40D6-82A2-6B8DFD3FEC27");

        private WhiteboardToolbar mToolbar;
        private StopShareToolbar mStopShareToolbar;

        /// <summary>
        /// Ratio points collected during the current drag that have not been sent yet; flushed
        /// every four points and at stroke end.
        /// </summary>
        private List<Point> mDrawingPointList = new List<Point>();
        /// <summary>
        /// Once the user has drawn locally, this is set and server messages carrying the local
        /// user's own id are ignored, so those lines are not drawn a second time. Only Reset clears
        /// it.
        /// </summary>
        private bool mIgnoreSelfLineFromServer = false;
        /// <summary>
        /// Last resolution passed to SetResolution.
        /// </summary>
        private int mWidthFromServer;
        private int mHeightFromServer;
        /// <summary>
        /// Whether the line start for the current drag has already gone out (or been queued). Later
        /// batches are sent as continuations; the flag is reset when the stroke or eraser drag
        /// finishes.
        /// </summary>
        private bool mIsFirstAlreadySend = false;

        /// <summary>
        /// Drawing attributes per incoming line id ("uid&amp;seq=N"). A line is drawn only after
        /// its colour and width have been defined here.
        /// </summary>
        private Dictionary<string, DrawingAttributes> mlineDrawingAttributeDict = new Dictionary<string, DrawingAttributes>();

        /// <summary>
        /// Maps each toolbar colour to its colour and RGBA string; used both to send colour strings
        /// and to turn received strings back into colours.
        /// </summary>
        private Dictionary<WhiteboardColorType, WhiteboardColorData> mColorDictionary = new Dictionary<WhiteboardColorType, WhiteboardColorData>();

        /// <summary>
        /// Set by a left press on the canvas. Mouse moves are ignored until it is set, and it is
        /// cleared as soon as a move sees the button released.
        /// </summary>
        private bool mMouseDowninBoder = false;


        // 添加关于批注的设置
        private ToolBarUC toolBarUC = null;
        /// <summary>
        /// Driven by the capture toolbar through SetPauseState; while true, every send path appends
        /// to pauseDrawDataList instead of calling the service.
        /// </summary>
        private bool isToolBarPaused = false;
        /// <summary>
        /// Outgoing operations queued during a pause, replayed in insertion order so a line's start
        /// precedes its continuations.
        /// </summary>
        private List<DrawData> pauseDrawDataList = new List<DrawData>();


        /// <summary>
        /// 构造函数
        /// </summary>
        public WhiteboardWindow()
        {
            // Event wiring follows InitializeComponent, so the named mInkCanvas exists before any
            // handler runs.
            InitializeComponent();
            this.Loaded += WhiteboardWindow_Loaded;
            Closing += WhiteboardWindow_Closing;
            // Binds the window to the shared DataManager singleton.
            this.DataContext = DataManager.GetInstance();
            // The colour table must be filled before any toolbar colour is applied or any server
            // colour string is converted.
            InitializeColorDictionary();
            // The title keeps its XAML value for the TorreRa customisation and for any key not
            // matched below; each other listed customisation loads its own title resource.
            if (!AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().TorreRaCustomizedName))
            {
                if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().RENREDEXCustomizedName))
                    Title = (string)Application.Current.FindResource("CUSTOM_RENREDEX_TITLE");
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().LorleliaCustomizedName))
                    Title = (string)Application.Current.FindResource("CUSTOM_LORLELIA_TITLE");
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().ValsaZaCustomizedName))
                    Title = (string)Application.Current.FindResource("CUSTOM_VALSAZA_TITLE");
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().MitaRoCustomizedName))
                    Title = (string)Application.Current.FindResource("CUSTOM_MITARO_TITLE");
            }
        }

        /// <summary>
        /// 初始化颜色定义列表
        /// </summary>
        private void InitializeColorDictionary()
        {
            // Clear makes repeated calls safe, because Dictionary.Add throws on a duplicate key.
            mColorDictionary.Clear();
            // White is the eraser colour. Its string "#0" is what ConvertToColor maps every
            // all-zero colour string to, and it is sent as the colour of eraser lines.
            mColorDictionary.Add(WhiteboardColorType.White, new WhiteboardColorData("#0", Colors.White));
            mColorDictionary.Add(WhiteboardColorType.Yellow, new WhiteboardColorData("#ffc766ff"));
            mColorDictionary.Add(WhiteboardColorType.LightYellow, new WhiteboardColorData("#ffc7667f"));
            mColorDictionary.Add(WhiteboardColorType.Black, new WhiteboardColorData("#181818ff"));
            mColorDictionary.Add(WhiteboardColorType.LightBlack, new WhiteboardColorData("#1818187f"));
            mColorDictionary.Add(WhiteboardColorType.Blue, new WhiteboardColorData("#2081bfff"));
            mColorDictionary.Add(WhiteboardColorType.LightBlue, new WhiteboardColorData("#2081bf7f"));
            mColorDictionary.Add(WhiteboardColorType.Red, new WhiteboardColorData("#ff6666ff"));
            mColorDictionary.Add(WhiteboardColorType.LightRed, new WhiteboardColorData("#ff66667f"));
        }

        /// <summary>
        /// 服务端清空画板数据的通知
        /// </summary>
        public void onWhiteboardAllLinesCleared()
        {
            // Strokes and per-line attributes are dropped together, so any later line must
            // redefine its colour and width before it can be drawn.
            mInkCanvas.Strokes.Clear();
            mlineDrawingAttributeDict.Clear();
        }

        /// <summary>
        /// 服务端下发白板绘制的数据
        /// </summary>
        /// <param name="data"></param>
        public void onWhiteboardLineDrawed(DrawLineResponseData data)
        {
            // Lines from the local user are skipped only after this client has drawn, since they
            // are already on the canvas. The uid comparison ignores case.
            if (!(mIgnoreSelfLineFromServer && CurrentUid.Equals(data.id, StringComparison.InvariantCultureIgnoreCase)))
            {
                string definedColorStr = string.Empty;
                int definedWidth = 0;
                // For example, uid "u1@DESK" with seq 7 gives "u1@DESK&seq=7", the key shared by
                // every message of that line.
                string lineId = GetLineId(data.id, data.seq);
                // Only messages that carry colour and width (typically the line start) create or
                // replace the attributes; continuations rely on the entry stored earlier.
                if (data.IsColorAndWidthDefined(out definedColorStr, out definedWidth))
                {
                    UpdateLineDrawingAttributeDict(lineId, definedColorStr, definedWidth);
                }

                if (mlineDrawingAttributeDict.ContainsKey(lineId))
                {
                    Color currColor = mlineDrawingAttributeDict[lineId].Color;
                    // A white line is an eraser path. Its width is on the 0–1000 scale, so on a
                    // canvas 800 wide a width of 25 erases with a 20-pixel ellipse.
                    if (currColor == Colors.White)
                    {
                        double width = ConvertToCanvasValue(mlineDrawingAttributeDict[lineId].Width);
                        EraseLineByPointsFromServer(data.p, width);
                    }
                    else
                    {
                        DrawLineByPointsFromServer(data.p, lineId);
                    }
                }
                else
                {
                    // Points for a line whose colour and width were never received are logged and
                    // dropped.
                    log.Error(string.Format("[Whiteboard] DrawLineResponseData error, the line not defined the color or width info. id = {0}, seq = {1}", data.id, data.seq));
                }
            }
        }

        /// <summary>
        /// Prepares the board for a new session: echo filtering is re-enabled, strokes are cleared
        /// and the canvas is reshaped to the server's aspect ratio. Per-line attributes are kept.
        /// </summary>
        public void Reset(int width, int height)
        {
            mIgnoreSelfLineFromServer = false;
            mInkCanvas.Strokes.Clear();
            SetResolution(width, height);
        }

        /// <summary>
        /// Creates both toolbars after the window is loaded, then hooks the mouse and ink events
        /// that feed outgoing drawing.
        /// </summary>
        private void WhiteboardWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeStopShareToolbar();
            InitializeToolbar();
            // Setting Topmost on and then off raises the window above others once without keeping
            // it pinned there.
            this.Topmost = true;
            this.Topmost = false;

            mInkCanvas.Cursor = Cursors.Pen;
            mInkCanvas.UseCustomCursor = true;

            // The Preview events run before InkCanvas handles the input, so the press point is
            // recorded before ink collection starts.
            mInkCanvas.PreviewMouseLeftButtonDown += inkCanvas_PreviewMouseLeftButtonDown;
            mInkCanvas.PreviewMouseMove += inkCanvas_PreviewMouseMove;
            mInkCanvas.StrokeCollected += inkCanvas_StrokeCollected;
            mInkCanvas.PreviewMouseLeftButtonUp += inkCanvas_PreviewMouseLeftButtonUp;
        }

        /// <summary>
        /// Places the stop toolbar at the top edge, centred on the primary screen and owned by this
        /// window so it follows it.
        /// </summary>
        private void InitializeStopShareToolbar()
        {
            //初始化画板界面的停止标注栏
            mStopShareToolbar = new StopShareToolbar();
            mStopShareToolbar.ShareStoped += mStopShareToolbar_ShareStoped;
            mStopShareToolbar.Owner = this;
            mStopShareToolbar.ShowInTaskbar = false;
            mStopShareToolbar.WindowStartupLocation = WindowStartupLocation.Manual;
            mStopShareToolbar.Top = 0;
            mStopShareToolbar.Left = SystemParameters.PrimaryScreenWidth / 2 - mStopShareToolbar.Width / 2;
        }

        private void InitializeToolbar()
        {
            mToolbar = new WhiteboardToolbar();
            mToolbar.ButtonClicked += mToolbar_ButtonClicked;
            mToolbar.ColorChanged += mToolbar_ColorChanged;
            mToolbar.Owner = this;
            mToolbar.ShowInTaskbar = false;
            mToolbar.WindowStartupLocation = WindowStartupLocation.Manual;
            // Places the drawing toolbar below the stop toolbar, 60 pixels plus the stop toolbar's
            // height plus a 10-pixel gap from the top.
            mToolbar.Top = 60 + mStopShareToolbar.Height + 10;
            mToolbar.Left = SystemParameters.PrimaryScreenWidth / 2 - mToolbar.Width / 2;

            mToolbar.Show();
        }

        /// <summary>
        /// Stopping the share goes through the same path as the close button, including its
        /// confirmation prompt.
        /// </summary>
        private void mStopShareToolbar_ShareStoped(object sender, EventArgs e)
        {
            BtnMainClose_Click(this, new RoutedEventArgs());
        }

        void mToolbar_ColorChanged(object sender, ColorEventArgs e)
        {
            SetColorForInkCanvas();
        }

        /// <summary>
        /// Clear asks for confirmation; Eraser switches to point erasing; every other command
        /// returns to ink mode, with Pencil and Highlighter also setting their pen widths.
        /// </summary>
        private void mToolbar_ButtonClicked(object sender, ButtonClickEventArgs e)
        {
            if (e.CommandType == CommandType.Clear)
            {
                clearButton_Click(this, null);
            }
            else if (e.CommandType == CommandType.Eraser)
            {
                // The eraser width is also written to DefaultDrawingAttributes because the
                // eraser's line start sends that width to the server.
                mInkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                mInkCanvas.UseCustomCursor = false;
                EllipseStylusShape shape = new EllipseStylusShape(ERASER_WIDTH, ERASER_WIDTH);
                mInkCanvas.EraserShape = shape;
                mInkCanvas.DefaultDrawingAttributes.Width = ERASER_WIDTH;
                mInkCanvas.DefaultDrawingAttributes.Height = ERASER_WIDTH;
            }
            else
            {
                // Any non-eraser command re-applies the toolbar colour and the pen cursor, which
                // undoes the eraser's cursor change.
                mInkCanvas.DefaultDrawingAttributes.FitToCurve = true; //解决锯齿问题

                if (e.CommandType == CommandType.Pencil)
                {
                    mInkCanvas.DefaultDrawingAttributes.Width = PENCIL_WIDTH;
                    mInkCanvas.DefaultDrawingAttributes.Height = PENCIL_WIDTH;
                }
                else if (e.CommandType == CommandType.Highlighter)
                {
                    mInkCanvas.DefaultDrawingAttributes.Width = HIGHLIGHTER_WIDTH;
                    mInkCanvas.DefaultDrawingAttributes.Height = HIGHLIGHTER_WIDTH;
                }
                SetColorForInkCanvas();
                mInkCanvas.EditingMode = InkCanvasEditingMode.Ink;
                mInkCanvas.Cursor = Cursors.Pen;
                mInkCanvas.UseCustomCursor = true;
            }
        }

        /// <summary>
        /// Finishes a locally drawn ink stroke. Strokes built from server data carry the line
        /// property and are skipped. This handler sends the remaining points and the stroke's last
        /// stylus point as the completed batch.
        /// </summary>
        void inkCanvas_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            if (!e.Stroke.ContainsPropertyData(mlinePropertyid))
            {
                if (mInkCanvas.EditingMode == InkCanvasEditingMode.Ink)
                {
                    // A stroke too short to fill a batch of four in PreviewMouseMove has not sent
                    // its start yet, so the start goes out here with whatever points were
                    // collected, leaving nothing for the continuation except the final point.
                    if (!mIsFirstAlreadySend)
                    {
                        StartOrQueueDrawing(ConvertToRGBAColorString(mInkCanvas.DefaultDrawingAttributes.Color), new List<Point>(mDrawingPointList));
                        mDrawingPointList.Clear();
                    }

                    List<Point> pointData = new List<Point>();
                    pointData.AddRange(mDrawingPointList);
                    mDrawingPointList.Clear();
                    StylusPointCollection pointList = e.Stroke.StylusPoints;
                    if (pointList.Count > 0)
                    {
                        // Converts the last stylus point to the 0–1000 grid. It is added only if
                        // it is more than 3 units from the previous unsent point on some axis, or
                        // if there is no such point.
                        Point point = ConvertToRatioPoint(new Point(pointList[pointList.Count - 1].X, pointList[pointList.Count - 1].Y));
                        if (pointData.Count == 0)
                        {
                            pointData.Add(point);
                        }
                        else
                        {
                            if (IsDistanceMatched(point, pointData[pointData.Count - 1]))
                            {
                                pointData.Add(point);
                            }
                        }
                    }

                    if (isToolBarPaused)
                    {
                        DrawData drawData = new DrawData();
                        drawData.pointDataList = pointData;
                        drawData.isCompleted = true;
                        pauseDrawDataList.Add(drawData);
                    }
                    else
                    {
                        VellaLix.Service.GalvelioServiceFactory.getGalvelioService().continueDrawing(pointData, true);
                    }

                    // Resets the start flag so the next press begins a new line with a fresh start
                    // message.
                    mIsFirstAlreadySend = false;

                    //处理本地引起的本地onDrawLine通知
                    mIgnoreSelfLineFromServer = true;
                }
            }
        }

        /// <summary>
        /// Starts a drag: discards any unsent points, records the press position on the 0–1000
        /// grid, and arms move handling.
        /// </summary>
        void inkCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                mDrawingPointList.Clear();
                Point point = e.GetPosition(mInkCanvas);
                Point ratioPoint = ConvertToRatioPoint(point);
                mDrawingPointList.Add(ratioPoint);
                mMouseDowninBoder = true;
            }
            Console.WriteLine(e.ToString());
        }

        /// <summary>
        /// Collects drag points for both ink and eraser modes and sends them in batches of four.
        /// The first batch becomes the line start; later batches become uncompleted continuations.
        /// </summary>
        void inkCanvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released)
            {
                mMouseDowninBoder = false;
            }

            if (!mMouseDowninBoder)
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed &&
                (mInkCanvas.EditingMode == InkCanvasEditingMode.Ink ||
                mInkCanvas.EditingMode == InkCanvasEditingMode.EraseByPoint))
            {
                Point point = e.GetPosition(mInkCanvas);
                Point ratioPoint = ConvertToRatioPoint(point);

                if (mDrawingPointList.Count == 0)
                {
                    mDrawingPointList.Add(ratioPoint);
                }
                else
                {
                    // Points closer than 3 units on both axes are dropped. From (100,100), a move
                    // to (102,103) is skipped but (104,100) is kept.
                    if (IsDistanceMatched(ratioPoint, mDrawingPointList[mDrawingPointList.Count - 1]))
                    {
                        mDrawingPointList.Add(ratioPoint);
                    }
                }

                // With four points collected, they are copied out and the buffer is cleared before
                // sending, so each point is sent once.
                if (mDrawingPointList.Count >= 4)
                {
                    List<Point> pointData = new List<Point>();
                    pointData.AddRange(mDrawingPointList);
                    mDrawingPointList.Clear();

                    if (!mIsFirstAlreadySend)
                    {
                        string colorStr = string.Empty;
                        // Eraser lines are sent in white, which is how receivers in
                        // onWhiteboardLineDrawed recognise an eraser path.
                        if (mInkCanvas.EditingMode == InkCanvasEditingMode.Ink)
                        {
                            colorStr = ConvertToRGBAColorString(mInkCanvas.DefaultDrawingAttributes.Color);
                        }
                        else if (mInkCanvas.EditingMode == InkCanvasEditingMode.EraseByPoint)
                        {
                            colorStr = this.mColorDictionary[WhiteboardColorType.White].RgbaStr;
                        }

                        StartOrQueueDrawing(colorStr, pointData);

                        mIsFirstAlreadySend = true;
                    }
                    else
                    {
                        if (isToolBarPaused)
                        {
                            DrawData drawData = new DrawData();
                            drawData.pointDataList = pointData;
                            drawData.isCompleted = false;
                            pauseDrawDataList.Add(drawData);
                        }
                        else
                        {
                            VellaLix.Service.GalvelioServiceFactory.getGalvelioService().continueDrawing(pointData, false);
                        }
                    }

                    //处理本地引起的本地onDrawLine通知
                    mIgnoreSelfLineFromServer = true;
                }
            }
        }

        /// <summary>
        /// Sends a line's start (colour, width, first points), or queues it while the toolbar is paused
        /// </summary>
        private void StartOrQueueDrawing(string colorStr, List<Point> pointData)
        {
            if (isToolBarPaused)
            {
                DrawData drawData = new DrawData();
                drawData.colorStr = colorStr;
                drawData.width = mInkCanvas.DefaultDrawingAttributes.Width;
                drawData.pointDataList = pointData;
                pauseDrawDataList.Add(drawData);
            }
            else
            {
                VellaLix.Service.GalvelioServiceFactory.getGalvelioService().startDrawing(colorStr, (int)mInkCanvas.DefaultDrawingAttributes.Width, pointData);
            }
        }

        /// <summary>
        /// Completes an eraser drag. InkCanvas collects no stroke while erasing, so the final batch
        /// and completed flag are sent here, from the unsent points plus the release position. Ink
        /// strokes are finished in inkCanvas_StrokeCollected instead.
        /// </summary>
        void inkCanvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (mInkCanvas.EditingMode == InkCanvasEditingMode.EraseByPoint)
            {
                List<Point> pointData = new List<Point>();
                pointData.AddRange(mDrawingPointList);
                Point point = e.GetPosition(mInkCanvas);
                Point ratioPoint = ConvertToRatioPoint(point);
                pointData.Add(ratioPoint);

                if (isToolBarPaused)
                {
                    DrawData drawData = new DrawData();
                    drawData.pointDataList = pointData;
                    drawData.isCompleted = true;
                    pauseDrawDataList.Add(drawData);
                }
                else
                {
                    VellaLix.Service.GalvelioServiceFactory.getGalvelioService().continueDrawing(pointData, true);
                }

                // Clears the drag state so the next press starts a new eraser line.
                mDrawingPointList.Clear();
                mIsFirstAlreadySend = false;
                mMouseDowninBoder = false;
            }
        }

        /// <summary>
        /// 根据橡皮路径点集合擦除服务端绘制的白板数据
        /// </summary>
        /// <param name="points">橡皮路径点集合</param>
        private void EraseLineByPointsFromServer(WhiteboardPoint[] points, double eraserWidth)
        {
            // Converts the 0–1000 points to canvas pixels so they line up with the local strokes.
            List<Point> pointList = new List<Point>();
            foreach (var point in points)
            {
                Point tempPoint = ConvertToCanvasPoint(new Point(point.x, point.y));
                pointList.Add(tempPoint);
            }
            StrokeCollection tempStrokes = new StrokeCollection();
            EllipseStylusShape shape = new EllipseStylusShape(eraserWidth, eraserWidth);
            // GetEraseResult returns the pieces of a stroke that lie outside the eraser path.
            // Strokes erased completely return nothing and drop out, and the collection is
            // replaced once the loop ends.
            foreach (Stroke stroke in mInkCanvas.Strokes)
            {
                StrokeCollection ts = stroke.GetEraseResult(pointList, shape);
                if (ts.Count > 0)
                {
                    tempStrokes.Add(ts);
                }
            }
            mInkCanvas.Strokes = tempStrokes;
        }

        /// <summary>
        /// 根据白板点集合和当前id生成白板数据
        /// </summary>
        /// <param name="points">白板点集合</param>
        /// <param name="lineId">当前白板数据的Id</param>
        private void DrawLineByPointsFromServer(WhiteboardPoint[] points, string lineId)
        {
            // Incoming points are converted from the 0–1000 grid to canvas pixels before becoming
            // stylus points.
            StylusPointCollection stylusPoints = new StylusPointCollection();
            foreach (var point in points)
            {
                Point tempPoint = ConvertToCanvasPoint(new Point(point.x, point.y));
                stylusPoints.Add(new StylusPoint(tempPoint.X, tempPoint.Y));
            }

            bool isDrawingStroke = false;
            // Searches for the stroke tagged with this line id. If found, the batch is appended so
            // one line stays one stroke across many messages.
            foreach (Stroke Strokes in mInkCanvas.Strokes)
            {
                if (Strokes.ContainsPropertyData(mlinePropertyid))
                {
                    object value = Strokes.GetPropertyData(mlinePropertyid);
                    if (value != null)
                    {
                        // The id comparison ignores case, matching the uid check in
                        // onWhiteboardLineDrawed.
                        if (value.ToString().Equals(lineId, StringComparison.InvariantCultureIgnoreCase))
                        {
                            //已经有显示，只是追加坐标点
                            Strokes.StylusPoints.Add(stylusPoints);
                            isDrawingStroke = true;
                            break;
                        }
                    }
                }
            }

            //没有线段，新建并添加到画布中
            if (!isDrawingStroke)
            {
                // The caller has already checked that the attributes exist, so this lookup cannot
                // miss. The new stroke is tagged so later batches of the same line find it.
                DrawingAttributes drawingAttributes = mlineDrawingAttributeDict[lineId];
                Stroke currentStroke = new Stroke(stylusPoints, drawingAttributes);
                currentStroke.AddPropertyData(mlinePropertyid, lineId);
                mInkCanvas.Strokes.Add(currentStroke);
            }
        }

        /// <summary>
        /// Uses the toolbar's current colour, which must be a key in mColorDictionary.
        /// </summary>
        private void SetColorForInkCanvas()
        {
            mInkCanvas.DefaultDrawingAttributes.Color = mColorDictionary[mToolbar.CurrentColor].Color;
        }

        /// <summary>
        /// On closing, tells the service to stop the whiteboard, discards queued operations, and
        /// removes every subscriber from the toolbar's pause delegate so SetPauseState is no longer
        /// called.
        /// </summary>
        void WhiteboardWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            StopSending();
            AppUIState.getIntance().WhiteboardOpenBySelf = false;
            pauseDrawDataList.Clear();
            if (toolBarUC != null)
            {
                toolBarUC.UpdatePauseState = null;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The content send window is closed only when no dual-stream sharing is active; the
            // whiteboard window is always released.
            if (AppUIState.getIntance().UIDualStreamSharingType == UIDualStreamSharingType.NONE)
            {
                AppUIState.getIntance().CloseContentSendWindow();
            }
            AppUIState.getIntance().CloseWhiteboardWindow();
        }

        private void StopSending()
        {
            // A call index of -1 means there is no call to stop, so it is only logged.
            if (AppUIState.getIntance().CallIndex != -1)
            {
                GalvelioServiceFactory.getGalvelioService().stopWhiteboard(AppUIState.getIntance().CallIndex);
            }
            else
            {
                log.Info("StopSendingContentExecute invalid call index");
            }
        }

        private string GetLineId(string uid, int lineSeq)
        {
            // Combines sender id and sequence number, e.g. "u1@DESK" and 3 give "u1@DESK&seq=3".
            return string.Format("{0}&seq={1}", uid, lineSeq);
        }

        /// <summary>
        /// Creates fresh attributes for the line, replacing any earlier definition for the same id,
        /// so a redefined line uses the new colour for later strokes.
        /// </summary>
        private void UpdateLineDrawingAttributeDict(string lineId, string definedColorStr, int definedWidth)
        {
            DrawingAttributes currDrawingAttributes = new DrawingAttributes();
            currDrawingAttributes.Color = ConvertToColor(definedColorStr);
            currDrawingAttributes.Width = definedWidth;
            currDrawingAttributes.Height = definedWidth;
            currDrawingAttributes.FitToCurve = true;
            if (mlineDrawingAttributeDict.ContainsKey(lineId))
            {
                mlineDrawingAttributeDict[lineId] = currDrawingAttributes;
            }
            else
            {
                mlineDrawingAttributeDict.Add(lineId, currDrawingAttributes);
            }
        }

        /// <summary>
        /// Reshapes the canvas to the server's aspect ratio by shrinking one side. The cross
        /// product compares the ratios without dividing. For a canvas of 800x600 and a server size
        /// of 1920x1080, 800*1080 - 600*1920 = -288000, so the height becomes 800*1080/1920 = 450.
        /// Differences within ±1 count as equal.
        /// </summary>
        private void SetResolution(int width, int height)
        {
            mWidthFromServer = width;
            mHeightFromServer = height;

            double isDifferent = mInkCanvas.Width * height - mInkCanvas.Height * width;
            if (isDifferent > 1)
            {
                mInkCanvas.Width = mInkCanvas.Height * width / height;
            }
            else if (isDifferent < -1)
            {
                mInkCanvas.Height = mInkCanvas.Width * height / width;
            }
            else
            {
                //do nothing
            }
        }

        private string CurrentUid
        {
            get
            {
                // The local user's whiteboard id: the profile id with "@DESK" appended, compared
                // against sender ids from the server.
                return AppUIState.getIntance().UserProfile.id + "@DESK";
            }
        }

        /// <summary>
        /// After confirmation, asks the service to clear the board, or queues the clear while
        /// paused. Local strokes are not removed here; onWhiteboardAllLinesCleared removes them.
        /// </summary>
        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            String title = GetStringFromResource("WHITE_BOARD_CLEAR_TITLE");
            String content = GetStringFromResource("WHITE_BOARD_CLEAR_PROMPT");
            MessageBoxResult result = CustomMessageBox.Show(title, content, this);
            if (result == MessageBoxResult.OK)
            {
                if (isToolBarPaused)
                {
                    DrawData drawData = new DrawData();
                    drawData.isClearWhiteBord = true;
                    pauseDrawDataList.Add(drawData);
                }
                else
                {
                    VellaLix.Service.GalvelioServiceFactory.getGalvelioService().clearWhiteboard();
                }
            }
        }

        /// <summary>
        /// 从资源文件中获取字符串
        /// </summary>
        /// <returns></returns>
        private string GetStringFromResource(string stringId)
        {
            // Throws if the resource key is missing, since FindResource does not return null.
            return Application.Current.FindResource(stringId).ToString();
        }

        /// <summary>
        /// 拖动窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is only valid while the left button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// 最小化窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMainMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 大小化窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMainMaximize_Click(object sender, RoutedEventArgs e)
        {
            SwitchWindowState();
        }

        /// <summary>
        /// 切换窗体的状态
        /// </summary>
        private void SwitchWindowState()
        {
            // A minimised window is left unchanged.
            switch (this.WindowState)
            {
                case WindowState.Normal:
                    switch2MaxState();
                    break;
                case WindowState.Maximized:
                    switch2NormalState();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Maximises the window and swaps the maximise button's three state images to the restore
        /// images.
        /// </summary>
        private void switch2MaxState()
        {
            WindowState = WindowState.Normal;
            WindowState = WindowState.Maximized;

            changeButtonImageSource(this.BtnMainMax, "imageMaxNormal", "imgRestoreNormal");
            changeButtonImageSource(this.BtnMainMax, "imageMaxOver", "imgRestoreOver");
            changeButtonImageSource(this.BtnMainMax, "imageMaxClick", "imgRestoreClick");
        }

        /// <summary>
        /// Restores the window and puts back the maximise images.
        /// </summary>
        private void switch2NormalState()
        {
            WindowState = WindowState.Normal;
            changeButtonImageSource(this.BtnMainMax, "imageMaxNormal", "imgMaxNormal");
            changeButtonImageSource(this.BtnMainMax, "imageMaxOver", "imgMaxOver");
            changeButtonImageSource(this.BtnMainMax, "imageMaxClick", "imgMaxClick");
        }

        /// <summary>
        /// Looks up the named image inside the button's template; if the template has no such
        /// element, nothing changes.
        /// </summary>
        private void changeButtonImageSource(Button button, string imageName, string sourceName)
        {
            Image image = button.Template.FindName(imageName, button) as Image;
            if (image != null)
            {
                image.Source = (BitmapImage)Application.Current.FindResource(sourceName);
            }
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            // When someone else opened the whiteboard, the user confirms before closing; when the
            // user opened it, the window closes at once.
            if (!AppUIState.getIntance().WhiteboardOpenBySelf)
            {
                String title = GetStringFromResource("WHITE_BOARD_CLOSE_TITLE");
                String content = GetStringFromResource("WHITE_BOARD_CLOSE_PROMPT");
                MessageBoxResult result = CustomMessageBox.Show(title, content, this);
                if (result == MessageBoxResult.OK)
                {
                    this.Close();
                }
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// True when the points differ by more than 3 units on either axis (a square, not circular,
        /// threshold). On the 0–1000 grid that is 0.3% of the canvas size.
        /// </summary>
        private bool IsDistanceMatched(Point srcPoint, Point targetPoint)
        {
            bool isDistanceMatched = false;
            double offsetX = srcPoint.X - targetPoint.X;
            double offsetY = srcPoint.Y - targetPoint.Y;
            if ((offsetX > 3) || (offsetX < -3)
                || (offsetY > 3) || (offsetY < -3))
            {
                isDistanceMatched = true;
            }
            return isDistanceMatched;
        }

        /// <summary>
        /// Reverse lookup from a colour to its table string. Returns an empty string for a colour
        /// not in the table.
        /// </summary>
        private string ConvertToRGBAColorString(Color color)
        {
            string colorStr = "";
            foreach (var pair in mColorDictionary)
            {
                if (pair.Value.Color == color)
                {
                    colorStr = pair.Value.RgbaStr;
                    break;
                }
            }
            return colorStr;
        }

        private Color ConvertToColor(string rgbaStr)
        {
            // Maps a received colour string to a colour, using the table first and parsing it
            // otherwise.
            Color curColor = new Color();
            bool isColorDefined = false;
            // Removing every '0' leaves only "#" for strings made of '#' and zeros, such as
            // "#00000000", so all such strings match White's "#0". Any other string is looked up
            // unchanged.
            string tempRgbaStr = rgbaStr.Replace("0", "");
            if (tempRgbaStr.Equals("#"))
            {
                tempRgbaStr = "#0";
            }
            else
            {
                tempRgbaStr = rgbaStr;
            }
            foreach (var pair in mColorDictionary)
            {
                if (pair.Value.RgbaStr == tempRgbaStr)
                {
                    curColor = pair.Value.Color;
                    isColorDefined = true;
                    break;
                }
            }
            if (!isColorDefined)
            {
                // For a string not in the table, the parsed channels are rotated: the value read
                // as blue becomes alpha, alpha becomes red, red becomes green and green becomes
                // blue. For an eight-digit #RRGGBBAA string read as one ARGB value, this puts the
                // trailing AA back in the alpha position.
                System.Drawing.Color rgbaColor = System.Drawing.ColorTranslator.FromHtml(rgbaStr);
                curColor = Color.FromArgb(rgbaColor.B, rgbaColor.A, rgbaColor.R, rgbaColor.G);
            }
            return curColor;
        }

        /// <summary>
        /// Scales a canvas position to the shared 0–1000 grid, so senders and receivers with
        /// different canvas sizes agree. On an 800x450 canvas, (400,225) becomes (500,500).
        /// </summary>
        private Point ConvertToRatioPoint(Point point)
        {
            return new Point(point.X * 1000 / mInkCanvas.Width, point.Y * 1000 / mInkCanvas.Height);
        }
        /// <summary>
        /// Inverse of ConvertToRatioPoint: (500,500) on an 800x450 canvas gives (400,225).
        /// </summary>
        private Point ConvertToCanvasPoint(Point point)
        {
            return new Point(point.X * mInkCanvas.Width / 1000, point.Y * mInkCanvas.Height / 1000);
        }

        /// <summary>
        /// Scales a received width by the canvas width only, e.g. 25 on an 800-wide canvas gives
        /// 20.
        /// </summary>
        private double ConvertToCanvasValue(double width)
        {
            return width * mInkCanvas.Width / 1000;
        }

        /// <summary>
        /// Subscribes to the pause state of the capture window's toolbar and turns its annotation
        /// display off. The subscription is removed again in WhiteboardWindow_Closing.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            toolBarUC = AppUIState.getIntance().CaptureContentWindow.FindName("uc_toolbar") as ToolBarUC;
            if (toolBarUC != null)
            {
                toolBarUC.DisplayAnotation(false);
                toolBarUC.UpdatePauseState += new ToolBarUC.Delegate_UpdatePauseState(SetPauseState);
            }
        }
        /// <summary>
        /// Records the pause state and, when unpausing, replays every queued operation in order,
        /// then empties the queue. Starts are told apart from continuations by a non-empty colour
        /// string.
        /// </summary>
        public void SetPauseState(bool isPaused)
        {
            lock(pauseDrawDataList)
            {
                isToolBarPaused = isPaused;
                if (!isToolBarPaused && pauseDrawDataList.Count > 0)
                {
                    foreach (DrawData drawData in pauseDrawDataList)
                    {
                        if (drawData.isClearWhiteBord)
                        {
                            VellaLix.Service.GalvelioServiceFactory.getGalvelioService().clearWhiteboard();
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(drawData.colorStr))
                            {
                                VellaLix.Service.GalvelioServiceFactory.getGalvelioService().continueDrawing(drawData.pointDataList, drawData.isCompleted);
                            }
                            else
                            {
                                VellaLix.Service.GalvelioServiceFactory.getGalvelioService().startDrawing(drawData.colorStr, (int)drawData.width, drawData.pointDataList);
                            }
                        }
                    }
                    pauseDrawDataList.Clear();
                }
            }

        }


        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Sets the shared toolbar flag whenever the window returns to the normal state.
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                AppUIState.getIntance().bActiveUCToolBar = true;
            }
        }
    }

}
