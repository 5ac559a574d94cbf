/*
 * Builds a random captcha string from a fixed alphabet and renders it as a PNG. The constructor
 * fixes CheckCode, and CreateCheckCodeImage draws it with noise lines and dots, returning a stream
 * rewound to its start. Both lock the one static Random shared by all instances.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace FenmeVex.Common
{
    /// <summary>
    /// 验证码：生成随机字符并画成图片
    /// </summary>
    public class ValidCode
    {
        public enum CodeType
        {
            Alphas
        }

        private const string Alphas = "ABCDEFGHJKLMNPQRSTUVWXYZ";

        private static readonly Random mRandom = new Random();

        /// <summary>
        /// 验证码文本
        /// </summary>
        public string CheckCode { get; private set; }

        public ValidCode(int length, CodeType type)
        {
            StringBuilder sb = new StringBuilder();
            // The lock is needed because the Random is static and shared; concurrent Next calls on
            // one Random instance can corrupt its state.
            lock (mRandom)
            {
                for (int i = 0; i < length; i++)
                {
                    sb.Append(Alphas[mRandom.Next(Alphas.Length)]);
                }
            }
            CheckCode = sb.ToString();
        }

        /// <summary>
        /// 画出验证码图片，返回PNG数据流
        /// </summary>
        public MemoryStream CreateCheckCodeImage()
        {
            // Each character takes a 22-pixel slot, with a 5-pixel margin on each side: a
            // 4-character code gives 4*22+10 = 98 pixels wide.
            int width = CheckCode.Length * 22 + 10;
            int height = 32;
            MemoryStream stream = new MemoryStream();
            using (Bitmap image = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(image))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(Color.White);
                lock (mRandom)
                {
                    // 干扰线
                    for (int i = 0; i < 6; i++)
                    {
                        using (Pen pen = new Pen(Color.FromArgb(mRandom.Next(120, 220), mRandom.Next(120, 220), mRandom.Next(120, 220))))
                        {
                            g.DrawLine(pen, mRandom.Next(width), mRandom.Next(height), mRandom.Next(width), mRandom.Next(height));
                        }
                    }
                    using (Font font = new Font("Arial", 16, FontStyle.Bold | FontStyle.Italic))
                    {
                        for (int i = 0; i < CheckCode.Length; i++)
                        {
                            using (Brush brush = new SolidBrush(Color.FromArgb(mRandom.Next(0, 120), mRandom.Next(0, 120), mRandom.Next(0, 120))))
                            {
                                // Each glyph gets a random vertical offset of 0 to 5 pixels,
                                // because Next's upper bound is exclusive.
                                g.DrawString(CheckCode[i].ToString(), font, brush, 5 + i * 22, mRandom.Next(0, 6));
                            }
                        }
                    }
                    // 干扰点
                    for (int i = 0; i < 60; i++)
                    {
                        image.SetPixel(mRandom.Next(width), mRandom.Next(height), Color.FromArgb(mRandom.Next(256), mRandom.Next(256), mRandom.Next(256)));
                    }
                }
                g.DrawRectangle(Pens.Silver, 0, 0, width - 1, height - 1);
                image.Save(stream, ImageFormat.Png);
            }
            // Rewinding lets the caller read the PNG from the start; the caller owns the returned
            // stream and must dispose it.
            stream.Position = 0;
            return stream;
        }
    }
}
