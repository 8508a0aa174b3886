// Stand-in for Grasshopper (the visual-programming host): canvas, capsules, fonts, palettes, skin, tooltips, mouse
// events and the menu text box. Nothing is drawn here; sizes are estimates. Plain replacement, see README.
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.Canvas
{
    /// <summary>The canvas components are drawn on.</summary>
    public class GH_Canvas
    {
        /// <summary>Alpha for elements that fade at medium zoom (fully shown here).</summary>
        public static int ZoomFadeMedium => 255;
    }

    /// <summary>Drawing pass of the canvas.</summary>
    public enum GH_CanvasChannel
    {
        /// <summary>Objects are drawn.</summary>
        Objects,
    }

    /// <summary>How an object answered a mouse event.</summary>
    public enum GH_ObjectResponse
    {
        /// <summary>Not handled.</summary>
        Ignore,
        /// <summary>Handled.</summary>
        Handled,
    }

    /// <summary>Colour scheme of a capsule.</summary>
    public enum GH_Palette
    {
        /// <summary>The normal grey.</summary>
        Normal,
        /// <summary>Black.</summary>
        Black,
        /// <summary>Locked (disabled) objects.</summary>
        Locked,
    }

    /// <summary>Colours of a palette.</summary>
    public class GH_PaletteStyle
    {
        /// <summary>Creates a style.</summary>
        public GH_PaletteStyle(Color edge)
        {
            Edge = edge;
        }

        /// <summary>Edge colour.</summary>
        public Color Edge { get; }
    }

    /// <summary>The canvas colour settings.</summary>
    public static class GH_Skin
    {
        /// <summary>Style of normal objects.</summary>
        public static GH_PaletteStyle palette_normal_standard { get; } = new GH_PaletteStyle(Color.Black);
    }

    /// <summary>Fonts of the canvas; widths are estimated from the font size (no measuring here).</summary>
    public static class GH_FontServer
    {
        private static Font _standard;
        private static Font _small;

        /// <summary>The standard font.</summary>
        public static Font Standard => _standard ?? (_standard = new Font(FontFamily.GenericSansSerif, 8f));

        /// <summary>The standard font adjusted for the zoom (the same here).</summary>
        public static Font StandardAdjusted => Standard;

        /// <summary>The small font.</summary>
        public static Font Small => _small ?? (_small = new Font(FontFamily.GenericSansSerif, 6f));

        /// <summary>A font like another at a new size.</summary>
        public static Font NewFont(Font font, float size) => new Font(font.FontFamily, size, font.Style);

        /// <summary>Estimated size of a text.</summary>
        public static SizeF MeasureString(string text, Font font) => new SizeF((text ?? string.Empty).Length * font.Size * 0.6f, font.Size * 1.2f);

        /// <summary>Estimated width of a text in pixels.</summary>
        public static int StringWidth(string text, Font font) => (int)Math.Ceiling(MeasureString(text, font).Width);
    }

    /// <summary>Draws capsules (nothing is drawn here).</summary>
    public class GH_CapsuleRenderEngine
    {
        /// <summary>The palette an object is drawn with.</summary>
        public static GH_Palette GetImpliedPalette(IGH_ActiveObject obj) => obj != null && obj.Locked ? GH_Palette.Locked : GH_Palette.Normal;

        /// <summary>Draws an icon.</summary>
        public void RenderIcon(Graphics graphics, Image icon, RectangleF box, int verticalOffset, int horizontalOffset)
        {
        }
    }

    /// <summary>A rounded box drawn for a component or button.</summary>
    public class GH_Capsule : IDisposable
    {
        private readonly Rectangle _box;

        private GH_Capsule(RectangleF box)
        {
            _box = Rectangle.Round(box);
        }

        /// <summary>The content area (the box less 2 pixels on each side).</summary>
        public Rectangle Box_Content => Rectangle.Inflate(_box, -2, -2);

        /// <summary>The engine that draws this capsule.</summary>
        public GH_CapsuleRenderEngine RenderEngine { get; } = new GH_CapsuleRenderEngine();

        /// <summary>A capsule without text.</summary>
        public static GH_Capsule CreateCapsule(RectangleF box, GH_Palette palette) => new GH_Capsule(box);

        /// <summary>A capsule with text.</summary>
        public static GH_Capsule CreateTextCapsule(RectangleF box, RectangleF textbox, GH_Palette palette, string text) =>
            new GH_Capsule(box);

        /// <summary>A capsule with text, corner radius and highlight.</summary>
        public static GH_Capsule CreateTextCapsule(RectangleF box, RectangleF textbox, GH_Palette palette, string text, int radius, int highlight) =>
            new GH_Capsule(box);

        /// <summary>Adds an input grip.</summary>
        public void AddInputGrip(PointF point)
        {
        }

        /// <summary>Adds an output grip.</summary>
        public void AddOutputGrip(PointF point)
        {
        }

        /// <summary>Draws the capsule.</summary>
        public void Render(Graphics graphics, bool selected, bool locked, bool hidden)
        {
        }

        /// <summary>Releases drawing resources.</summary>
        public void Dispose()
        {
        }
    }
}

namespace Grasshopper.GUI
{
    /// <summary>Drawing helpers (nothing is drawn here).</summary>
    public static class GH_GraphicsUtil
    {
        /// <summary>Draws an overlay (such as the obsolete mark) on an object.</summary>
        public static void RenderObjectOverlay(Graphics graphics, IGH_DocumentObject obj, RectangleF box)
        {
        }
    }

    /// <summary>Tooltip contents.</summary>
    public class GH_TooltipDisplayEventArgs : EventArgs
    {
        /// <summary>Title.</summary>
        public string Title { get; set; }

        /// <summary>Text.</summary>
        public string Text { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }
    }

    /// <summary>A mouse event on the canvas.</summary>
    public class GH_CanvasMouseEvent
    {
        /// <summary>Creates an event.</summary>
        public GH_CanvasMouseEvent(MouseButtons button, PointF canvasLocation)
        {
            Button = button;
            CanvasLocation = canvasLocation;
        }

        /// <summary>The button.</summary>
        public MouseButtons Button { get; }

        /// <summary>Location in canvas coordinates.</summary>
        public PointF CanvasLocation { get; }
    }

    /// <summary>A text box in a context menu.</summary>
    public class GH_MenuTextBox
    {
        private readonly ToolStripTextBox _box;

        /// <summary>Handles a key press in the box.</summary>
        public delegate void KeyDownEventHandler(GH_MenuTextBox sender, KeyEventArgs e);

        /// <summary>Handles a text change in the box.</summary>
        public delegate void TextChangedEventHandler(GH_MenuTextBox sender, string text);

        /// <summary>Adds a text box to a menu.</summary>
        public GH_MenuTextBox(ToolStripDropDown menu, string text, KeyDownEventHandler keydown, TextChangedEventHandler textchanged, bool enabled)
        {
            _box = new ToolStripTextBox { Text = text ?? string.Empty, Enabled = enabled };
            if (keydown != null)
                _box.KeyDown += (s, e) => keydown(this, e);
            if (textchanged != null)
                _box.TextChanged += (s, e) => textchanged(this, _box.Text);
            menu.Items.Add(_box);
        }

        /// <summary>The text.</summary>
        public string Text
        {
            get => _box.Text;
            set => _box.Text = value;
        }

        /// <summary>The tooltip.</summary>
        public string ToolTipText
        {
            get => _box.ToolTipText;
            set => _box.ToolTipText = value;
        }
    }
}
