/*
 * Builds a random verification-code image. A code of _len characters is made from cryptographic
 * random bytes, or taken from the constructor. It is then drawn on a white bitmap with random
 * lines, gradient text, noise pixels, an optional sine warp and a border, and returned as a GIF
 * stream or a WPF BitmapFrame. CheckCode exposes the drawn code so input can be compared against
 * it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Media.Imaging;

namespace VeldaRel.Common.Other
{
    public class ValidCode
    {
        private const double PI2 = 6.283185307179586d;
        private int _len;
        /// <summary>
        /// Horizontal space per character in pixels. The bitmap is this times the code length wide,
        /// and each character after the first is drawn this far right of the one before.
        /// </summary>
        private readonly float _jianju = 18f;
        private readonly float _height = 24f;
        private CodeType _codetype;
        private string _checkCode;

        public enum CodeType
        {
            Words = 0,
            Numbers = 1,
            Characters = 2,
            Alphas = 3
        }

        public string CheckCode
        {
            get
            {
                return _checkCode;
            }
        }

        /// <summary>
        /// A non-blank code is used as given and never regenerated. With an empty code, the first
        /// CreateCheckCodeStream call generates one and stores it, so later calls draw the same
        /// code.
        /// </summary>
        public ValidCode(int len, CodeType ctype, string code = "")
        {
            _len = len;
            _codetype = ctype;
            _checkCode = code;
        }

        /// <summary>
        /// Reads four bytes from the cryptographic generator as an unsigned 32-bit integer and
        /// reduces it modulo maxValue, giving 0 to maxValue - 1. maxValue must be positive or the
        /// modulo throws; every call here passes a positive constant.
        /// </summary>
        private static int NextRandom(int maxValue)
        {
            byte[] bytes = new byte[4];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return (int)(BitConverter.ToUInt32(bytes, 0) % (uint)maxValue);
        }

        private string GenerateNumbers()
        {
            string str = "";

            for (int index = 0; index < _len; ++index)
            {
                string code = Convert.ToString(NextRandom(10000) % 10);
                str += code;
            }
            return str.Trim();
        }

        private string GenerateCharacters()
        {
            string str = "";
            for (int index = 0; index < _len; ++index)
            {
                // 65 is 'A', so adding a value from 0 to 25 gives an upper-case letter from 'A' to
                // 'Z'.
                string code = Convert.ToString((char)(65 + NextRandom(10000) % 26));
                str += code;
            }
            return str.Trim();
        }

        private string GenerateAlphas()
        {
            string str = "";
            for (int index = 0; index < _len; ++index)
            {
                string code;
                if (NextRandom(500) % 2 == 0)
                {
                    code = Convert.ToString(NextRandom(10000) % 10);
                }
                else
                {
                    code = Convert.ToString((char)(65 + NextRandom(10000) % 26));
                }
                str += code;
            }

            return str.Trim();
        }

        /// <summary>
        /// Returns a new white bitmap in which each source pixel (i, j) is moved along one axis by
        /// the sine of its position on the other axis. With bXDir true, a multiplier of 3, a phase
        /// of 1 and a height of 24, row 6 gives sin(2π·6/24 + 1) ≈ 0.54, so its pixels shift
        /// (int)1.62 = 1 pixel right. Pixels pushed outside the bitmap are dropped.
        /// </summary>
        private Bitmap TwistImage(Bitmap srcBmp, bool bXDir, double dMultValue, double dPhase)
        {
            Bitmap destBmp = new Bitmap(srcBmp.Width, srcBmp.Height);
            Graphics graph = Graphics.FromImage(destBmp);
            SolidBrush bush = new SolidBrush(Color.White);
            graph.FillRectangle(bush, 0, 0, destBmp.Width, destBmp.Height);
            graph.Dispose();

            double dBaseAxisLen = bXDir ? (double)destBmp.Height : (double)destBmp.Width;

            for (int i = 0; i < destBmp.Width; i++)
            {
                for (int j = 0; j < destBmp.Height; j++)
                {
                    double dx = bXDir ? (PI2 * (double)j) / dBaseAxisLen : (PI2 * (double)i) / dBaseAxisLen;
                    dx += dPhase;
                    double dy = Math.Sin(dx);

                    int nOldX = bXDir ? i + (int)(dy * dMultValue) : i;
                    int nOldY = bXDir ? j : j + (int)(dy * dMultValue);

                    Color color = srcBmp.GetPixel(i, j);
                    if (nOldX >= 0 && nOldX < destBmp.Width
                     && nOldY >= 0 && nOldY < destBmp.Height)
                    {
                        destBmp.SetPixel(nOldX, nOldY, color);
                    }
                }
            }

            bush.Dispose();

            return destBmp;
        }

        private string GetCheckCode(CodeType type)
        {
            string str;
            switch (type)
            {
                case CodeType.Alphas:
                    str = GenerateAlphas();
                    break;
                case CodeType.Numbers:
                    str = GenerateNumbers();
                    break;
                case CodeType.Characters:
                    str = GenerateCharacters();
                    break;
                default:
                    // CodeType.Words has no generator of its own and gets the mixed
                    // digit-and-letter code.
                    str = GenerateAlphas();
                    break;
            }
            return str;
        }

        private float GetScale(float dpi)
        {
            float scale;
            try
            {
                // Turns the surface DPI into a factor against 96. At 120 DPI it is 0.8, and
                // DrawFont then uses (int)(14 × 0.8) = 11 as the font size.
                scale = 96 / dpi;
            }
            catch (Exception)
            {
                scale = 1;
            }

            return scale;
        }

        private void DrawBackgroudLine(Graphics g, int width, int heigt)
        {
            Random rand = new Random();
            for (int i = 0; i < 18; i++)
            {
                int pointX = rand.Next(width);
                int pointXX = rand.Next(width);
                int pointY = rand.Next(heigt);
                int pointYY = rand.Next(heigt);
                // Color.FromArgb takes alpha from the top byte, and rand.Next() is non-negative,
                // so line alpha stays between 0 and 127.
                g.DrawLine(new Pen(Color.FromArgb(rand.Next()), 1), pointX, pointY, pointXX, pointYY);
            }
        }

        private void DrawFont(Graphics g, int width, int heigt, float scale, string text)
        {
            Font font = new Font("Times New Roman", (int)(14 * scale), FontStyle.Bold);//字体及字号 

            using (LinearGradientBrush brush = new LinearGradientBrush(new Rectangle(0, 0, width, heigt), Color.Blue, Color.DarkRed, 1.2f, true))//背景渐变
            {
                // Words draws the whole string in one call. Every other type draws one character
                // at a time at x = 2 + i × 18.
                switch (_codetype)
                {
                    case CodeType.Words:
                        g.DrawString(text, font, brush, 2, 2);
                        break;
                    default:
                        for (int i = 0; i < text.Length; i++)
                        {
                            g.DrawString(text.Substring(i, 1), font, brush, 2 + i * _jianju, 1);
                        }
                        break;
                }
            }
        }

        private void DrawForegroundPixel(Bitmap image, int width, int heigt)
        {
            Random rand = new Random();
            for (int i = 0; i < 150; i++)
            {
                int pixelX = rand.Next(width);
                int pixelY = rand.Next(heigt);
                image.SetPixel(pixelX, pixelY, Color.FromArgb(rand.Next()));//前景噪点
            }
        }

        /// <summary>
        /// validate code stream
        /// </summary>
        /// <returns></returns>
        public Stream CreateCheckCodeStream()
        {
            string checkCode = string.IsNullOrWhiteSpace(_checkCode)
                ? (_checkCode = GetCheckCode(_codetype))
                : _checkCode;

            if (checkCode == null || checkCode.Trim() == string.Empty)
                return null;

            Bitmap backImg = new Bitmap((int)Math.Ceiling(checkCode.Length * _jianju), (int)_height);
            Graphics graph = Graphics.FromImage(backImg);

            try
            {
                graph.Clear(Color.White);

                //绘制线段
                DrawBackgroudLine(graph, backImg.Width, backImg.Height);

                float dpi = GetScale(graph.DpiX);

                //绘制text
                DrawFont(graph, backImg.Width, backImg.Height, dpi, checkCode);

                //绘制噪点
                DrawForegroundPixel(backImg, backImg.Width, backImg.Height);

                if (_codetype != CodeType.Words)
                {
                    // Only the non-Words types are warped. TwistImage returns a new bitmap, and
                    // from here on that bitmap is the one saved.
                    backImg = TwistImage(backImg, true, 3, 1);//正弦摆动
                }

                //图片边框
                graph.DrawRectangle(new Pen(Color.Silver), 0, 0, backImg.Width - 1, backImg.Height - 1);

                MemoryStream ms = new MemoryStream();
                backImg.Save(ms, ImageFormat.Gif);
                // Rewound so that a reader such as BitmapFrame.Create starts at the first byte;
                // the caller owns the returned stream.
                ms.Position = 0;

                return ms;
            }
            finally
            {
                // The GIF bytes are already in the memory stream, so disposing the bitmap and
                // graphics here does not affect what is returned.
                graph.Dispose();
                backImg.Dispose();
            }
        }

        /// <summary>
        /// validate code image
        /// </summary>
        /// <returns></returns>
        public BitmapFrame CreateCheckCodeImage()
        {
            // Returns null when no code could be produced, for example when the length is zero.
            Stream imgStream = CreateCheckCodeStream();

            if (imgStream != null)
            {
                BitmapFrame validImg = BitmapFrame.Create(imgStream);
                return validImg;
            }

            return null;
        }
    }
}
