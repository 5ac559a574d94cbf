/*
 * Shows a borderless, topmost ink canvas over a shared screen and keeps its annotations in step
 * with a remote service. Local pen and eraser moves become points on a 0–1000 grid, are batched,
 * and are sent through GalvelioService as one start call followed by continue calls. Incoming
 * DrawLineResponseData messages are mapped back to canvas pixels and are either appended to a
 * stroke tagged with their line id or used to erase existing strokes. mIsContentSending, set by
 * Reset, picks the active direction: when true, local input is not sent and remote lines are
 * drawn; when false, the window's own echoed lines only trigger a delayed clear. A floating
 * AnnotationToolbar chooses tool and color, and the color table maps between Color values and the
 * RGBA strings sent to and received from the service.
 */
using log4net;
using FenmeVex.View.Utils;
using FenmeVex.ViewModel;
using VellaLix.Module.WebSocket;
using VellaLix.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace FenmeVex.View
{
    /// <summary>
    /// AnnotationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AnnotationWindow : Window
    {
        /// <summary>
        /// Widths are in device-independent pixels. The value left in
        /// DefaultDrawingAttributes.Width is also what startAnnotationDrawing sends as the line
        /// width.
        /// </summary>
        private const int ERASER_WIDTH = 20;
        private const int PENCIL_WIDTH = 2;
        private const int HIGHLIGHTER_WIDTH = 15;

        private static ILog log = LogManager.GetLogger(typeof(WhiteboardWindow).Name);

        private AnnotationToolbar mToolbar;
        private StopShareToolbar mStopShareToolbar;

        /// <summary>
        /// Last resolution passed to SetResolution, kept so that SizeChanged can reapply the aspect
        /// ratio after resetting the canvas to the window size.
        /// </summary>
        private int mWidthFromServer;
        private int mHeightFromServer;

        /// <summary>
        /// Key of the custom stroke property that stores a remote line id. Strokes drawn locally
        /// lack it, which is how StrokeCollected tells them apart from remote ones.
        /// </summary>
        private Guid mlinePropertyid = new Guid("10B8A7E4-AE32-40D6-82A2-6B8DFD3FEC27");
        /// <summary>
        /// Grid points of the current local line that have not been sent yet. Filled on mouse down
        /// and move, emptied each time a batch goes out.
        /// </summary>
        private List<Point> mDrawingPointList = new List<Point>();

        /// <summary>
        /// Set after any local send and cleared by Reset. In content-sending mode it makes
        /// onWhiteboardLineDrawed drop lines carrying this user's uid.
        /// </summary>
        private bool mIgnoreSelfLineFromServer = false;

        /// <summary>
        /// True once startAnnotationDrawing has gone out for the current local line, so later
        /// batches go as continue calls. Reset when the line ends.
        /// </summary>
        private bool mIsFirstAlreadySend = false;
        /// <summary>
        /// Drawing attributes per remote line id (see GetLineId). Filled when a message defines
        /// color and width; a line needs an entry here before any of its points can be drawn.
        /// </summary>
        private Dictionary<string, DrawingAttributes> mlineDrawingAttributeDict = new Dictionary<string, DrawingAttributes>();

        /// <summary>
        /// Two-way color table: ConvertToRGBAColorString looks entries up by Color, ConvertToColor
        /// by string.
        /// </summary>
        private Dictionary<WhiteboardColorType, WhiteboardColorData> mColorDictionary = new Dictionary<WhiteboardColorType, WhiteboardColorData>();
        /// <summary>
        /// Created in the Loaded handler, so it is null before then; the null-conditional calls
        /// rely on that.
        /// </summary>
        private DispatcherTimer mClearTimer;

        /// <summary>
        /// Also read at load to choose maximized or normal window state, so Reset must run before
        /// the window loads for that choice to follow it.
        /// </summary>
        private bool mIsContentSending = false;

        public AnnotationWindow()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(WhiteboardWindow_Loaded);
            // 画布随窗口大小，再按服务器分辨率的宽高比缩小一边（SetResolution）
            this.SizeChanged += delegate
            {
                // The window size is restored first, so SetResolution always narrows from the full
                // window rather than from an already narrowed canvas.
                this.mInkCanvas.Width = this.ActualWidth;
                this.mInkCanvas.Height = this.ActualHeight;
                SetResolution(mWidthFromServer, mHeightFromServer);
            };
            this.Closing += new System.ComponentModel.CancelEventHandler(WhiteboardWindow_Closing);

            this.InitializeColorDictionary();

            // Keeps the XAML title when the customization key is the TorreRa one or matches none
            // of the listed names. Otherwise a branded title is read from application resources.
            if (!AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().TorreRaCustomizedName))
            {
                if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().RENREDEXCustomizedName))
                {
                    this.Title = (string)Application.Current.FindResource("CUSTOM_RENREDEX_TITLE");
                }
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().LorleliaCustomizedName))
                {
                    this.Title = (string)Application.Current.FindResource("CUSTOM_LORLELIA_TITLE");
                }
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().ValsaZaCustomizedName))
                {
                    this.Title = (string)Application.Current.FindResource("CUSTOM_VALSAZA_TITLE");
                }
                else if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().MitaRoCustomizedName))
                {
                    this.Title = (string)Application.Current.FindResource("CUSTOM_MITARO_TITLE");
                }
            }
        }
        private void InitializeColorDictionary()
        {
            // Clearing first keeps the method repeatable, since Dictionary.Add throws on a
            // duplicate key.
            mColorDictionary.Clear();

            // White is the eraser marker: a remote line in this color erases, and local eraser
            // lines are sent with this entry's string.
            mColorDictionary.Add(WhiteboardColorType.White, new WhiteboardColorData("#0", System.Windows.Media.Colors.White));
            mColorDictionary.Add(WhiteboardColorType.Yellow, new WhiteboardColorData("#ffc766ff"));
            mColorDictionary.Add(WhiteboardColorType.LightYellow, new WhiteboardColorData("#ffc7667f"));

            mColorDictionary.Add(WhiteboardColorType.Black, new WhiteboardColorData("#181818ff"));
            mColorDictionary.Add(WhiteboardColorType.LightBlack, new WhiteboardColorData("#1818187f"));

            mColorDictionary.Add(WhiteboardColorType.Blue, new WhiteboardColorData("#2081bfff"));
            mColorDictionary.Add(WhiteboardColorType.LightBlue, new WhiteboardColorData("#2081bf7f"));

            mColorDictionary.Add(WhiteboardColorType.Red, new WhiteboardColorData("#ff6666ff"));
            mColorDictionary.Add(WhiteboardColorType.LightRed, new WhiteboardColorData("#ff66667f"));
        }
        #region 接收服务器消息
        /// <summary>
        /// Forgetting the attributes as well means later points for an old line id are logged as
        /// errors until a message defines that line again.
        /// </summary>
        public void onWhiteboardAllLinesCleared()
        {
            mInkCanvas.Strokes.Clear();

            mlineDrawingAttributeDict.Clear();
        }

        public void onWhiteboardLineDrawed(DrawLineResponseData data)
        {
            // Messages that arrive while the window is hidden are dropped, not queued.
            if (!this.IsVisible)
            {
                return;
            }

            if (mIsContentSending)
            {
                // Skips echoes of this user's own lines once something has been sent since the
                // last Reset; the uid comparison ignores case.
                if (mIgnoreSelfLineFromServer && CurrentUid.Equals(data.id, StringComparison.InvariantCultureIgnoreCase))
                {
                    return; //当次数据过来画在自己的屏幕了，可忽略
                }

                string definedColorStr = string.Empty;
                int definedWidth = 0;
                // Example: uid "u1@DESK" with seq 3 gives the key "u1@DESK&seq=3".
                string lineId = GetLineId(data.id, data.seq);
                // When the message carries color and width, they replace any stored attributes for
                // this line. A line never defined this way has its points logged and dropped
                // below.
                if (data.IsColorAndWidthDefined(out definedColorStr, out definedWidth))
                {
                    UpdateLineDrawingAttributeDict(lineId, definedColorStr, definedWidth);
                }

                if (mlineDrawingAttributeDict.ContainsKey(lineId))
                {
                    Color drawingColor = mlineDrawingAttributeDict[lineId].Color;
                    // White marks an eraser line. Its width is on the 0–1000 grid and is scaled to
                    // canvas pixels before erasing.
                    if (drawingColor == System.Windows.Media.Colors.White)
                    {
                        double eraserWidth = ConvertToCanvasValue(mlineDrawingAttributeDict[lineId].Width);
                        EraseLineByPointsFromServer(data.p, eraserWidth);
                    }
                    else
                    {
                        DrawLineByPointsFromServer(data.p, lineId);
                    }
                }
                else
                {
                    log.Error(String.Format("[Whiteboard] DrawLineResponseData error, the line not defined the color or width info. id = {0}, seq = {1}", data.id, data.seq));
                }
            }
            else
            {
                // In receive-only mode, seeing its own line come back starts the 600 ms timer that
                // wipes the canvas.
                if (CurrentUid.Equals(data.id, StringComparison.InvariantCultureIgnoreCase))
                {
                    mClearTimer?.Start();
                }
            }
        }

        #endregion

        #region Public方法
        public void SetWindowSize(Rect rect)
        {
            // A zero-sized rect leaves the window where it was.
            if(rect.Width == 0 || rect.Height == 0)
            {
                return;
            }

            this.Left = rect.X;
            this.Top = rect.Y;
            this.Width = rect.Width;
            this.Height = rect.Height;
        }

        public void Reset(int width, int height, bool isContentSending)
        {
            // Strokes are cleared but the per-line attributes are kept, so a remote line continued
            // after Reset is redrawn as a new stroke with its stored attributes.
            mIsContentSending = isContentSending;
            mIgnoreSelfLineFromServer = false;

            mInkCanvas.Strokes.Clear(); //为了减少涂鸦线残留，清空

            SetResolution(width, height);
        }

        public void SwithToolbar()
        {
            // The capture window's pause button is shown while the toolbar is hidden, and hidden
            // while the toolbar is shown.
            if (mToolbar.Visibility == Visibility.Visible)
            {
                mToolbar.Visibility = System.Windows.Visibility.Collapsed;

                if (AppUtils.IsWindowOpen<AnnotationWindow>(""))
                {
                    AppUIState.getIntance().CaptureContentWindow.ShowPauseButton(true);
                }
            }
            else
            {
                mToolbar.Visibility = System.Windows.Visibility.Visible;

                if (AppUtils.IsWindowOpen<AnnotationWindow>(""))
                {
                    AppUIState.getIntance().CaptureContentWindow.ShowPauseButton(false);
                }
            }
        }
        
        #endregion

        #region Window事件
        private void WhiteboardWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeToolbar();

            if(mIsContentSending)
            {
                this.WindowState = WindowState.Maximized;
            }
            else
            {
                this.WindowState = WindowState.Normal;
            }

            this.WindowStyle = WindowStyle.None;
            this.ResizeMode = ResizeMode.NoResize;
            this.Topmost = true;

            mInkCanvas.Cursor = System.Windows.Input.Cursors.Pen;
            mInkCanvas.UseCustomCursor = true;
            
            // Preview events record points before InkCanvas handles the same input.
            this.mInkCanvas.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(inkCanvas_PreviewMouseLeftButtonDown);
            this.mInkCanvas.PreviewMouseMove += new MouseEventHandler(inkCanvas_PreviewMouseMove);
            this.mInkCanvas.StrokeCollected += new InkCanvasStrokeCollectedEventHandler(inkCanvas_StrokeCollected);
            this.mInkCanvas.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(inkCanvas_PreviewMouseLeftButtonUp);

            // Clears all strokes 600 ms after Start. The Tick handler stops the timer, so each
            // started clear runs once.
            mClearTimer = new DispatcherTimer();
            mClearTimer.Tick += MClearTimer_Tick;
            mClearTimer.Interval = new TimeSpan(0, 0, 0, 0, 600);
        }

        private void MClearTimer_Tick(object sender, EventArgs e)
        {
            mClearTimer?.Stop();
            mInkCanvas.Strokes.Clear();
        }

        private void InitializeStopShareToolbar()
        {
            mStopShareToolbar = new StopShareToolbar();
            mStopShareToolbar.ShareStoped += new EventHandler(mStopShareToolbar_ShareStoped);
            mStopShareToolbar.Owner = this;
            mStopShareToolbar.ShowInTaskbar = false;
            mStopShareToolbar.WindowStartupLocation = WindowStartupLocation.Manual;
            mStopShareToolbar.Top = 0;
            mStopShareToolbar.Left = (this.Left + this.Width / 2 - mStopShareToolbar.Width / 2) / GetCurrentDPI();
            mStopShareToolbar.Show();
        }

        private void InitializeToolbar()
        {
            mToolbar = new AnnotationToolbar();
            mToolbar.ButtonClicked += new EventHandler<ButtonClickEventArgs>(mToolbar_ButtonClicked);
            mToolbar.ColorChanged += new EventHandler<ColorEventArgs>(mToolbar_ColorChanged);
            mToolbar.Owner = this;
            mToolbar.ShowInTaskbar = false;
            mToolbar.WindowStartupLocation = WindowStartupLocation.Manual;
            // The toolbar sits 100 units below the annotation rect's top and is centred on the
            // window. Its left edge is divided by the DPI factor: for example, Left 0, Width 1920
            // and a toolbar 400 wide at 150% give (960 − 200) / 1.5 ≈ 506.7.
            mToolbar.Top = DataManager.GetInstance().RectAnotation.Top + 100;
            mToolbar.Left = (this.Left + this.Width / 2 - mToolbar.Width / 2) / GetCurrentDPI();
            mToolbar.Show();
        }
        #endregion

        #region 事件
        private void mStopShareToolbar_ShareStoped(object sender, EventArgs e)
        {
        }

        private void mToolbar_ColorChanged(object sender, ColorEventArgs e)
        {
            SetColorForInkCanvas();
        }

        private void mToolbar_ButtonClicked(object sender, ButtonClickEventArgs e)
        {
            // Every tool except Mouse gives the canvas a near-invisible fill; Mouse makes it fully
            // transparent and turns editing off.
            if (e.CommandType == CommandType.Clear)
            {
                SetInkCanvasBackground(false);
                clearButton_Click(this, null);
            }
            else if (e.CommandType == CommandType.Eraser)
            {
                SetInkCanvasBackground(false);

                // EraseByPoint removes only the parts of strokes under the 20-unit ellipse. The
                // default width is also set to 20, so mouse-move sends that width with the eraser
                // line.
                mInkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                mInkCanvas.UseCustomCursor = false;
                EllipseStylusShape stylusShape = new EllipseStylusShape(ERASER_WIDTH, ERASER_WIDTH);
                mInkCanvas.EraserShape = stylusShape;

                mInkCanvas.DefaultDrawingAttributes.Width = ERASER_WIDTH;
                mInkCanvas.DefaultDrawingAttributes.Height = ERASER_WIDTH;
            }
            else if (e.CommandType == CommandType.Mouse)
            {
                SetInkCanvasBackground(true);
                mInkCanvas.EditingMode = InkCanvasEditingMode.None;
            }
            else
            {
                SetInkCanvasBackground(false);

                // Commands other than Pencil and Highlighter keep the previous width, but still
                // switch to ink with the current color.
                mInkCanvas.DefaultDrawingAttributes.FitToCurve = true;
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
                mInkCanvas.Cursor = System.Windows.Input.Cursors.Pen;
                mInkCanvas.UseCustomCursor = true;
            }
        }

        private void SetInkCanvasBackground(bool isTransparent)
        {
            if(isTransparent)
            {
                mInkCanvas.Background = Brushes.Transparent;
            }
            else
            {
                // Opacity 0.01 keeps the canvas visually clear while still giving it a fill,
                // unlike the Brushes.Transparent used for the Mouse tool.
                SolidColorBrush whiteBrush = new SolidColorBrush(Colors.White);
                whiteBrush.Opacity = 0.01;
                mInkCanvas.Background = whiteBrush;
            }
        }

        /// <summary>
        /// Ends a local ink line; strokes tagged with a line id are remote and ignored. If a start
        /// call already went out, the unsent buffered points plus the stroke's last point go as the
        /// final continue call. Otherwise the line never reached four buffered points, so it is
        /// started here with the buffered points, and the last point follows alone.
        /// </summary>
        private void inkCanvas_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            if (mIsContentSending)
            {
                return;
            }

            if (!e.Stroke.ContainsPropertyData(mlinePropertyid) && mInkCanvas.EditingMode == InkCanvasEditingMode.Ink)
            {
                List<Point> drawingList = new List<Point>();
                if (mIsFirstAlreadySend)
                {
                    drawingList.AddRange(mDrawingPointList);
                }
                StylusPointCollection pointList = e.Stroke.StylusPoints;
                if (pointList.Count > 0)
                {
                    // Only the stroke's last stylus point is added, and only when it is more than
                    // 3 grid units from the previous point.
                    Point newRatioPoint = ConvertToRatioPoint(new Point(pointList[pointList.Count - 1].X, pointList[pointList.Count - 1].Y));
                    if (drawingList.Count == 0)
                    {
                        drawingList.Add(newRatioPoint);
                    }
                    else
                    {
                        if (IsDistanceMatched(newRatioPoint, drawingList[drawingList.Count - 1]))
                        {
                            drawingList.Add(newRatioPoint);
                        }
                    }
                }

                if (!mIsFirstAlreadySend)
                {
                    string colorStr = ConvertToRGBAColorString(mInkCanvas.DefaultDrawingAttributes.Color);
                    // A copy is passed, so clearing mDrawingPointList on the next mouse down
                    // leaves the sent list unchanged.
                    GalvelioServiceFactory.getGalvelioService().startAnnotationDrawing(colorStr, (int)mInkCanvas.DefaultDrawingAttributes.Width, new List<Point>(mDrawingPointList));
                }
                GalvelioServiceFactory.getGalvelioService().continueAnnotationDrawing(drawingList, true);

                // Resetting here ends the line, so the next mouse move begins a new start call.
                mIsFirstAlreadySend = false;
                mIgnoreSelfLineFromServer = true;
            }
        }

        private void inkCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Each press starts a fresh buffer with the press point as its first grid point.
                mDrawingPointList.Clear();

                Point point = e.GetPosition(mInkCanvas);
                Point ratioPoint = ConvertToRatioPoint(point);

                mDrawingPointList.Add(ratioPoint);
            }
            Console.WriteLine(e.ToString());
        }
    
        private void inkCanvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if(mIsContentSending)
            {
                return;
            }

            // Eraser moves are streamed the same way as ink, so remote viewers receive the eraser
            // path.
            if (e.LeftButton==MouseButtonState.Pressed && (mInkCanvas.EditingMode == InkCanvasEditingMode.Ink || mInkCanvas.EditingMode == InkCanvasEditingMode.EraseByPoint))
            {
                Point point = e.GetPosition(mInkCanvas);
                Point ratioPoint = ConvertToRatioPoint(point);
                if (mDrawingPointList.Count == 0)
                {
                    mDrawingPointList.Add(ratioPoint);
                }
                else
                {
                    // Points too close to the last kept point are dropped, which thins the stream.
                    if (IsDistanceMatched(ratioPoint, mDrawingPointList[mDrawingPointList.Count-1]))
                    {
                        mDrawingPointList.Add(ratioPoint);
                    }
                }

                // Four kept points make one batch. For example, a press at x 0 and moves at 5, 10
                // and 15 grid units: the third move fills the buffer, sends all four points and
                // empties it.
                if (mDrawingPointList.Count >= 4)
                {
                    List<Point> drawingList = new List<Point>();
                    drawingList.AddRange(mDrawingPointList);
                    mDrawingPointList.Clear();

                    if (!mIsFirstAlreadySend)
                    {
                        string colorStr = string.Empty;
                        if (mInkCanvas.EditingMode == InkCanvasEditingMode.Ink)
                        {
                            colorStr = ConvertToRGBAColorString(mInkCanvas.DefaultDrawingAttributes.Color);

                        }
                        else if (mInkCanvas.EditingMode == InkCanvasEditingMode.EraseByPoint)
                        {
                            // The eraser is sent as a line in the White entry's color string,
                            // which receivers treat as erasing.
                            colorStr = mColorDictionary[WhiteboardColorType.White].RgbaStr;
                        }
                        GalvelioServiceFactory.getGalvelioService().startAnnotationDrawing(colorStr, (int)mInkCanvas.DefaultDrawingAttributes.Width, drawingList);
                        
                        mIsFirstAlreadySend = true;
                    }
                    else
                    {
                        GalvelioServiceFactory.getGalvelioService().continueAnnotationDrawing(drawingList, false);
                    }

                    mIgnoreSelfLineFromServer = true;
                }
            }
        }

        private void inkCanvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if(mIsContentSending)
            {
                return;
            }
            // Eraser lines raise no StrokeCollected event, so the eraser path is closed here with
            // the release point; ink lines are closed in inkCanvas_StrokeCollected.
            if (mInkCanvas.EditingMode == InkCanvasEditingMode.EraseByPoint)
            {
                List <Point> drawingList = new List<Point>();
                drawingList.AddRange(mDrawingPointList);

                Point point = e.GetPosition(mInkCanvas);
                Point ratioPoint = ConvertToRatioPoint(point);
                drawingList.Add(ratioPoint);
                GalvelioServiceFactory.getGalvelioService().continueAnnotationDrawing(drawingList, true);

                mDrawingPointList.Clear();

                mIsFirstAlreadySend = false;
            }
        }

        /// <summary>
        /// Builds the eraser path in canvas pixels, then replaces the whole collection with each
        /// stroke's erase result. Strokes fully covered give an empty result and are dropped.
        /// </summary>
        private void EraseLineByPointsFromServer(WhiteboardPoint[] points, double eraserWidth)
        {
            List<Point> drawingList = new List<Point>();
            foreach (WhiteboardPoint point in points)
            {
                Point canvasPoint = ConvertToCanvasPoint(new Point(point.x, point.y));
                drawingList.Add(canvasPoint);
            }

            StrokeCollection newStrokes = new StrokeCollection();

            EllipseStylusShape stylusShape = new EllipseStylusShape(eraserWidth, eraserWidth);
            foreach (Stroke stroke in mInkCanvas.Strokes)
            {
                StrokeCollection sc = stroke.GetEraseResult(drawingList, stylusShape);
                if (sc.Count > 0)
                {
                    newStrokes.Add(sc);
                }
            }

            mInkCanvas.Strokes = newStrokes;
        }
    
        /// <summary>
        /// Points of one remote line arrive over several messages. They are appended to the stroke
        /// whose stored id matches lineId ignoring case, or they start a new tagged stroke. The
        /// caller has already checked that lineId is in mlineDrawingAttributeDict, which the
        /// indexer below relies on.
        /// </summary>
        private void DrawLineByPointsFromServer(WhiteboardPoint[] points, string lineId)
        {
            StylusPointCollection spc = new StylusPointCollection();
            foreach (WhiteboardPoint point in points)
            {
                Point ratioPoint = ConvertToCanvasPoint(new Point(point.x, point.y));
                spc.Add(new StylusPoint(ratioPoint.X, ratioPoint.Y));
            }

            bool haveAppend = false;
            foreach (Stroke stroke in mInkCanvas.Strokes)
            {
                if (stroke.ContainsPropertyData(mlinePropertyid))
                {
                    object id = stroke.GetPropertyData(mlinePropertyid);
                    if(id!=null)
                    {
                        if(id.ToString().Equals(lineId, StringComparison.InvariantCultureIgnoreCase))
                        {
                            stroke.StylusPoints.Add(spc);
                            haveAppend = true;
                            break;
                        }
                    }
                }
            }

            if (!haveAppend)
            {
                DrawingAttributes drawingAttribute = mlineDrawingAttributeDict[lineId];
                Stroke s = new Stroke(spc, drawingAttribute);
                s.AddPropertyData(mlinePropertyid, lineId);
                mInkCanvas.Strokes.Add(s);
            }
        }
        
        private void SetColorForInkCanvas()
        {
            // The toolbar's current color type must be in the table; a missing key throws
            // KeyNotFoundException.
            mInkCanvas.DefaultDrawingAttributes.Color = mColorDictionary[mToolbar.CurrentColor].Color; 
        }
        #endregion

        private void WhiteboardWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            AppUIState.getIntance().CloseAnnotationWindow();
        }

        private void StopSending()
        {
            if (AppUIState.getIntance().CallIndex == -1)
            {
                log.Info("StopSendingContentExecute invalid call index");
                return;
            }
            GalvelioServiceFactory.getGalvelioService().stopAnnotation(AppUIState.getIntance().CallIndex);
        }

        private string GetLineId(string uid, int lineSeq)
        {
            return string.Format("{0}&seq={1}", uid, lineSeq);
        }

        private void UpdateLineDrawingAttributeDict(string lineId, string definedColorStr, int definedWidth)
        {
            // The color string is resolved through ConvertToColor. The width is stored as
            // received, unlike the eraser width, which onWhiteboardLineDrawed scales.
            DrawingAttributes drawingAttribute = new DrawingAttributes();
            drawingAttribute.Color = ConvertToColor(definedColorStr);
            drawingAttribute.Width = definedWidth;
            drawingAttribute.Height = definedWidth;
            drawingAttribute.FitToCurve = true;

            if(mlineDrawingAttributeDict.ContainsKey(lineId))
            {
                mlineDrawingAttributeDict[lineId] = drawingAttribute;
            }
            else
            {
                mlineDrawingAttributeDict.Add(lineId, drawingAttribute);
            }
        }

        /// <summary>
        /// Narrows one side of the canvas so its aspect matches width:height. The cross product
        /// compares canvasW/canvasH with width/height without dividing, and a gap within ±1 is left
        /// alone. Example: a 1920×1200 canvas and 1920×1080 give 1920·1080 − 1200·1920 &lt; −1, so
        /// the height becomes 1920·1080/1920 = 1080.
        /// </summary>
        private void SetResolution(int width, int height)
        {
            this.mWidthFromServer = width;
            this.mHeightFromServer = height;

            double widthAndHeightD = this.mInkCanvas.Width * height - this.mInkCanvas.Height * width;
            if (widthAndHeightD > 1)
            {
                this.mInkCanvas.Width = this.mInkCanvas.Height * width / height;
            }
            else if (widthAndHeightD < -1)
            {
                this.mInkCanvas.Height = this.mInkCanvas.Width * height / width;
            }
        }

        private string CurrentUid
        {
            get
            {
                // Example: profile id "42" gives "42@DESK", the form compared against data.id.
                return string.Format("{0}@DESK", AppUIState.getIntance().UserProfile.id);
            }
        }

        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            mInkCanvas.Strokes.Clear();
            GalvelioServiceFactory.getGalvelioService().clearAnnotation();
        }

        private string GetStringFromResource(string stringId)
        {
            return Application.Current.FindResource(stringId).ToString();
        }

        private double GetCurrentDPI()
        {
            var window = Application.Current.MainWindow;

            var source = PresentationSource.FromVisual(window);
            // M11 is the main window's horizontal device scale: 1.0 at 96 DPI, 1.5 at 144 DPI.
            Matrix matrix = source.CompositionTarget.TransformToDevice;
            var dpiWidthFactor = matrix.M11;

            return dpiWidthFactor;
        }

        /// <summary>
        /// True when the points differ by more than 3 grid units on either axis. (100,100) against
        /// (102,104) passes on y; against (102,103) it fails.
        /// </summary>
        private bool IsDistanceMatched(Point srcPoint, Point targetPoint)
        {
            bool isCanAdd = false;
            double dx = srcPoint.X - targetPoint.X;
            double dy = srcPoint.Y - targetPoint.Y;
            if (dx<-3 || dx>3 || dy < -3 || dy > 3)
            {
                isCanAdd = true;
            }

            return isCanAdd;
        }

        private string ConvertToRGBAColorString(Color color)
        {
            string colorStr = "";
            // Reverse lookup by exact Color; a color not in the table yields an empty string.
            foreach(KeyValuePair<WhiteboardColorType, WhiteboardColorData> pair in mColorDictionary)
            {
                if(pair.Value.Color == color)
                {
                    colorStr = pair.Value.RgbaStr;
                    break;
                }
            }

            return colorStr;
        }

        private Color ConvertToColor(string rgbaStr)
        {
            Color color = new Color();
            bool isFound = false;

            // A string made only of '#' and zeros is matched against the White entry's string; any
            // other string is compared as given.
            string tmpStr = rgbaStr.Replace("0", "");
            if (tmpStr.Equals("#"))
            {
                tmpStr = "#0";
            }
            else
            {
                tmpStr = rgbaStr;
            }

            foreach (KeyValuePair<WhiteboardColorType, WhiteboardColorData> pair in mColorDictionary)
            {
                if (pair.Value.RgbaStr == tmpStr)
                {
                    color = pair.Value.Color;
                    isFound = true;
                    break;
                }
            }

            if (!isFound)
            {
                // Unmatched strings are parsed by ColorTranslator.FromHtml, which reads eight hex
                // digits as ARGB. For an RGBA string its A, R, G and B therefore hold the red,
                // green, blue and alpha bytes, and the argument order puts them back in place.
                System.Drawing.Color colorFromStr = System.Drawing.ColorTranslator.FromHtml(rgbaStr);
                color = Color.FromArgb(colorFromStr.B, colorFromStr.A, colorFromStr.R, colorFromStr.G);
            }

            return color;
        }

        private System.Windows.Point ConvertToRatioPoint(System.Windows.Point point)
        {
            // Maps canvas pixels to a 0–1000 grid on each axis, so sender and receivers agree
            // whatever their canvas size: x 400 on a 1600-wide canvas becomes 250.
            return new System.Windows.Point(point.X * 1000 / this.mInkCanvas.Width, point.Y * 1000 / this.mInkCanvas.Height);
        }

        private System.Windows.Point ConvertToCanvasPoint(System.Windows.Point point)
        {
            // Inverse of ConvertToRatioPoint: 250 on a 1200-wide canvas becomes 300.
            return new System.Windows.Point(point.X * this.mInkCanvas.Width / 1000, point.Y * this.mInkCanvas.Height / 1000);
        }

        private double ConvertToCanvasValue(double width)
        {
            // Scales a grid length by the canvas width only: 20 on a 1500-wide canvas becomes 30.
            return width * this.mInkCanvas.Width / 1000;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists once the window is loaded; it is passed with true to
            // AppSharingIgnoreCoveredWindow.
            WindowInteropHelper interop = new WindowInteropHelper(this);
            GalvelioServiceFactory.getGalvelioService().AppSharingIgnoreCoveredWindow(interop.Handle, true);
        }
    }
}
