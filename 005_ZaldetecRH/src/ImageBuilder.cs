using System.Drawing;
using System.Drawing.Drawing2D;
using FontStyle = System.Drawing.FontStyle;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace Zaldetec.RH
{
    /// <summary>
    /// Builds small text-tag bitmaps that serve as command icons.
    /// </summary>
    public static class ImageBuilder
    {
        #region Color
        /// <summary>
        /// Draws a tag in the provided graphics, this is a workaround as Rhino does not general vector icons for commands.
        /// See how Grasshopper does the same thing xD
        /// </summary>
        /// <param name="g"></param>
        /// <param name="tag"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private static void DrawIconTag(Graphics g, Brush textBrush, Brush backgroundBrush, string tag, int width = 24, int height = 24)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;

            // draw in the text
            StringFormat stringFormat = new StringFormat()
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.Character, // no wrap and fit text into the box of input width
                FormatFlags = StringFormatFlags.NoWrap
            };
            float fontSize = 12f;

            // do not zoom at high scale
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

            // The caller passes the full width: a single character gets a square, and longer tags get
            // one tag-height of width per character; for example, "ABC" at height 24 gives a width of 72.
            var textWidth = width;

            RectangleF textRec = new RectangleF(0, 0, textWidth, height);
            // One character sits in a circle, and longer text sits in a rectangle.
            if (tag.Length == 1)
            {
                // draw circle
                g.FillEllipse(backgroundBrush, textRec);
            }
            else
            {
                // draw rectangle
                g.FillRectangle(backgroundBrush, textRec);
            }

            // need 'using' to avoid locking the font file!
            using (Font font =
                new Font("Calibri", fontSize, System.Drawing.GraphicsUnit.Pixel))
            {
                g.DrawString(tag, font, textBrush, textRec, stringFormat);
            }
        }

        /// <summary>
        /// Build a bitmap with the tag as the provided character.
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static Bitmap BuildIcon(string tag, int height = 24)
        {
            // DrawIconTag uses this width as is, so the tag fills the bitmap without clipping or
            // padding.
            var width = tag.Length > 1 ? (height * tag.Length) : height;

            Bitmap img = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(img))
            {
                DrawIconTag(g, Brushes.White, Brushes.DarkGray, tag, width, height);
            }

            return img;
        }
        #endregion

        #region Transparent color

        /// <summary>
        /// Draws on a 32-bit RGBA bitmap so the corners outside the circle stay transparent.
        /// </summary>
        public static Eto.Drawing.Bitmap BuildEtoIcon(string tag, int height = 24)
        {
            // get the font and measure if needed
            Eto.Drawing.Font font = Rhino.Resources.EtoFonts.NormalFont;
            var fontSize = font.MeasureString(tag);

            // for transparency we have to use 32 bits per pixel (4 bytes per pixel)
            var width = tag.Length == 1 ? height : (int)fontSize.Width + 4;
           
            var bmp = new Eto.Drawing.Bitmap(width, height, Eto.Drawing.PixelFormat.Format32bppRgba);
            using (var gfx = new Eto.Drawing.Graphics(bmp))
            {
                Eto.Drawing.RectangleF textRec = new Eto.Drawing.RectangleF(0, 0, width, height);

                var brush = Eto.Drawing.Brushes.DarkGray;
                if (tag.Length == 1)
                    gfx.FillEllipse(brush, textRec);
                else
                    gfx.FillRectangle(brush, textRec);

                // add the text in the middle      
                Eto.Drawing.PointF point = new Eto.Drawing.PointF((width - fontSize.Width) / 2, (height - fontSize.Height) / 2);
                gfx.DrawText(font, Eto.Drawing.Brushes.White, point, tag);
            }

            return bmp;
        }

        #endregion
    }
}
