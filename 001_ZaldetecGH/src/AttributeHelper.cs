/*
 * Draws a filled label box just above a component's bounds, showing a project owner and project
 * name; the attribute Render methods call it. If owner/name fits on one line within the component
 * width minus 6, it is drawn that way. Otherwise the font shrinks and the owner and name are
 * stacked on two lines in a box twice as tall.
 */
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace Zaldetec.GH
{
    public static class AttributeHelper
    {
        #region
        /// <summary>
        /// Does nothing when Projname is null or empty. The box is centred horizontally on bounds,
        /// its bottom edge sits on bounds.Y, and both fill and text alpha follow
        /// GH_Canvas.ZoomFadeMedium.
        /// </summary>
        public static void DrawProjName(Graphics graphics, RectangleF bounds, string projOwner, string Projname)
        {
            if (String.IsNullOrEmpty(Projname)) { return; }

            const int t = 6;
            const int w = 15;
            double projY = bounds.Y - t * 2.5;
            Font font = GH_FontServer.Small;
            int projw = GH_FontServer.Standard.Height;
            // The font size scales inversely with the standard font height; for example, a height
            // of 14 gives Math.Round(116/14) = 8.
            float fontSize = (float)Math.Round(116 / (decimal)projw);
            font = GH_FontServer.NewFont(GH_FontServer.Standard, fontSize);
            int projnamewidth = GH_FontServer.StringWidth(Projname, font);
            int ownerwidth = GH_FontServer.StringWidth(projOwner, font);
            int projectwidth = GH_FontServer.StringWidth(Projname + "/" + projOwner, font) + 4;
            int width = (int)bounds.Width - 6;
            int h = 15;
            if (width < projectwidth)
            {
                h = 30;
                // Shrink ratio example: with fontSize 8, width 94 and a widest line of 120, the
                // new size is 8*94/124 ≈ 6.06. Math.Min below keeps the font from ever growing.
                float newCompSize = fontSize * width / (Math.Max(projnamewidth, ownerwidth) + 4);
                font = GH_FontServer.NewFont(GH_FontServer.Standard, Math.Min(fontSize,newCompSize));
                projnamewidth = GH_FontServer.StringWidth(Projname,font);
                ownerwidth = GH_FontServer.StringWidth(projOwner, font);
                projectwidth =Math.Max(projnamewidth,ownerwidth) + 4;
            }
            width = Math.Max(projectwidth, width);
            var projRec = new Rectangle((int)(bounds.X + (bounds.Width / 2 - width / 2)), (int)bounds.Y - h, width, h);
            graphics.FillRectangle(
                new SolidBrush(Color.FromArgb(GH_Canvas.ZoomFadeMedium, GH_Skin.palette_normal_standard.Edge)),
                projRec);
            SolidBrush brush = new SolidBrush(Color.FromArgb(GH_Canvas.ZoomFadeMedium, 248, 248, 248));
            if (h == 30)
            {
                // Two-line case: the owner text starts w (15) units above the name text, and the
                // name text starts at projY, which is bounds.Y - 15.
                graphics.DrawString(projOwner, font, brush, new PointF(projRec.Left + width / 2 - ownerwidth / 2, (float)projY - w));
                graphics.DrawString(Projname, font, brush, new PointF(projRec.Left + width / 2 - projnamewidth / 2, (float)projY));
            }
            else
            {
                Projname = projOwner + "/" + Projname;
                graphics.DrawString(Projname, font, brush, new PointF(projRec.Left + width / 2 - projectwidth / 2, (float)projY));
            }
            font.Dispose();
            brush.Dispose();
        }
        #endregion
    }
}
