/*
 * Draws a string as vector outlines: the text is turned into a geometry, filled with one brush and
 * traced with a pen of another. The font and wrap-limit setters drop the cached geometry and
 * request a new measure and render. The brush and thickness setters only request a repaint of the
 * cached geometry. Measuring and rendering both build their text through CreateFormattedText, so
 * the size reported to layout and the outline drawn follow the same wrapping and height rules,
 * which depend on the scroll value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace FenmeVex.View.Utils
{
    /// <summary>
    /// 描边文字(字幕)：文字轮廓用Fill填充，用Stroke描边；
    /// 不滚动时按MaxTextWidth换行，滚动时排成一行
    /// </summary>
    public class OutlinedText : FrameworkElement
    {
        private string mText = string.Empty;
        private FontFamily mFont = new FontFamily("Microsoft YaHei");
        private double mFontSize = 20;
        private bool mBold = false;
        private Brush mFill = Brushes.White;
        private Brush mStroke = Brushes.Black;
        private double mStrokeThickness = 1;
        private double mMaxTextWidth = 0;
        private double mMaxTextHeight = 0;
        /// <summary>
        /// Outline cache built on the first render after a change; null means it must be rebuilt
        /// from the current text and font.
        /// </summary>
        private Geometry mTextGeometry = null;

        // 字幕参数：动作、位置、是否滚动
        public string action = string.Empty;
        public string location = string.Empty;
        /// <summary>
        /// Values above zero put the text on one line and ignore MaxTextWidth.
        /// </summary>
        public int scroll = 0;

        public string Text
        {
            get { return mText; }
            set { mText = value ?? string.Empty; OnTextChanged(); }
        }

        public FontFamily Font
        {
            get { return mFont; }
            set { mFont = value; OnTextChanged(); }
        }

        public double FontSize
        {
            get { return mFontSize; }
            set { mFontSize = value; OnTextChanged(); }
        }

        public bool Bold
        {
            get { return mBold; }
            set { mBold = value; OnTextChanged(); }
        }

        public Brush Fill
        {
            get { return mFill; }
            set { mFill = value; InvalidateVisual(); }
        }

        public Brush Stroke
        {
            get { return mStroke; }
            set { mStroke = value; InvalidateVisual(); }
        }

        public double StrokeThickness
        {
            get { return mStrokeThickness; }
            set { mStrokeThickness = value; InvalidateVisual(); }
        }

        public double MaxTextWidth
        {
            get { return mMaxTextWidth; }
            set { mMaxTextWidth = value; OnTextChanged(); }
        }

        public double MaxTextHeight
        {
            get { return mMaxTextHeight; }
            set { mMaxTextHeight = value; OnTextChanged(); }
        }

        /// <summary>
        /// Assigns scroll before Text, so the rebuild that setting Text triggers already uses the
        /// new scroll mode.
        /// </summary>
        public void SetOutlinedText(string action, string content, string location, int scroll)
        {
            this.action = action;
            this.location = location;
            this.scroll = scroll;
            Text = content;
        }

        private void OnTextChanged()
        {
            mTextGeometry = null;
            InvalidateMeasure();
            InvalidateVisual();
        }

        private FormattedText CreateFormattedText()
        {
            // The brush passed here never shows: rendering draws only the built geometry, painted
            // with mFill and the stroke pen.
            FormattedText formattedText = new FormattedText(mText, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(mFont, FontStyles.Normal, mBold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal),
                mFontSize, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            // Example: scroll 0 with MaxTextWidth 300 wraps lines at 300; scroll 1 leaves the
            // width unlimited, so a long caption stays on one line.
            if (scroll <= 0 && mMaxTextWidth > 0)
            {
                formattedText.MaxTextWidth = mMaxTextWidth;
            }
            if (mMaxTextHeight > 0)
            {
                // The height cap is never below one and a half font sizes: FontSize 20 with
                // MaxTextHeight 20 gives 30, so a single line still fits.
                formattedText.MaxTextHeight = Math.Max(mMaxTextHeight, mFontSize * 1.5);
            }
            return formattedText;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            FormattedText formattedText = CreateFormattedText();
            // The pen is centred on the outline, so one stroke thickness is added to each
            // dimension: text 100 wide with thickness 2 reports 102.
            return new Size(formattedText.WidthIncludingTrailingWhitespace + mStrokeThickness, formattedText.Height + mStrokeThickness);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (mTextGeometry == null)
            {
                FormattedText formattedText = CreateFormattedText();
                mTextGeometry = formattedText.BuildGeometry(new Point(0, 0));
            }
            drawingContext.DrawGeometry(mFill, new Pen(mStroke, mStrokeThickness), mTextGeometry);
        }
    }
}
