/*
 * Draws a color legend in screen space for a false-color display: a bar bitmap built from a
 * LegendParameter plus a list of positioned labels for ticks, a title and optional out-of-range
 * notes. The constructors call Setup, which caches the font size and color, renders the bar with
 * GDI+ and builds the labels. Draw then paints the cached bitmap and labels in the active
 * viewport. Relocate and OnLegendMove write a new position into the shared parameter and rebuild
 * only the labels. RemapTickLabels swaps tick texts and keeps its mapper so that later rebuilds
 * reapply it for string-valued legends.
 */
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using Drawing = System.Drawing;
using RhinoDoc = Rhino.RhinoDoc;
using Honeybee.UI;
using Rhino;
using Rhino.UI;
using Guid = System.Guid;
using Rhino.DocObjects;

namespace Core.Render
{
    using UI = Honeybee.UI;

    public class LegendScreen
    {
        /// <summary>
        /// When true, Draw paints the labels yellow and rebuilds them on every frame.
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// These start at the opposite extremes, so with the one-argument constructor the tests in
        /// UpdateLabels never pass and no "Max value" or "Min value" notes appear.
        /// </summary>
        private double _valueMin = double.MaxValue;
        private double _valueMax = double.MinValue;

        /// <summary>
        /// Holds the last mapper given to RemapTickLabels; while it is null, reapplying it in
        /// UpdateLabels does nothing.
        /// </summary>
        private Dictionary<double, string> _customLabels;

        /// <summary>
        /// Built only by Setup, which only the constructors call, so moving the legend or changing
        /// its labels reuses this image.
        /// </summary>
        private DisplayBitmap _legend {  get; set; }  // Sync with legend parameter
        private int _fontHeight { get; set; }  // Sync with parameter
        private Drawing.Color _fontColor { get; set; }  // Sync with parameter
        /// <summary>
        /// Each entry holds a screen position, the value it labels and its text; raw is
        /// double.MaxValue for the title and the notes, so they never match a tick key when
        /// remapping.
        /// </summary>
        private List<(float x, float y, double raw, string label)> _legendLabels { get; set; }  // Sync with parameter
        /// <summary>
        /// This is the caller's own object: Relocate writes X and Y into it, and disposal clears
        /// the reference.
        /// </summary>
        private UI.LegendParameter _legendParameter { get; set; }

        /// <summary>
        /// Computed once per class from the default system font height divided by 12, and used to
        /// scale every FontHeight to pixels.
        /// </summary>
        private static double _fontScale = Drawing.SystemFonts.DefaultFont.Height / 12;

        public Drawing.Rectangle Boundary
        {
            // Returns Empty after disposal, because the parameter has been cleared by then.
            get => _legendParameter == null ? Drawing.Rectangle.Empty : _legendParameter.GetBoundary;
        }

        private bool _disposed = false;

        public LegendScreen(UI.LegendParameter param)
        {
            _legendParameter = param;
            Setup();
        }

        /// <summary>
        /// valueMin and valueMax are the data extremes. For example, data max 120 against a legend
        /// Max of 100 adds the note "Max value: 120".
        /// </summary>
        public LegendScreen(UI.LegendParameter param, double valueMin, double valueMax)
        {
            _legendParameter = param;
            _valueMin = valueMin;
            _valueMax = valueMax;
            Setup();
        }

        private void Setup()
        {
            UI.LegendParameter param = _legendParameter;
            _fontHeight = (int)(param.FontHeight * _fontScale);
            _fontColor = Convert.ToColor(param.FontColor);

            _legend = GenBitmap(param);
            // Runs while _customLabels is still null, so no remap is applied at construction.
            UpdateLabels(param);
        }

        /// <summary>
        /// Returns count evenly spaced fractions from 0 to 1, or the same values reversed. For
        /// example, count 5 gives 0, 0.25, 0.5, 0.75, 1. A count of 1 or less returns the single
        /// value 0, so the array is never empty.
        /// </summary>
        private static float[] GenFactors(int count, bool reversed)
        {
            float[] facs = count > 1 ? new float[0] : new float[1];

            int segmentLength = count - 1;
            if (segmentLength > 0)
            {
                facs = Enumerable.Range(0, count)
                    .Select(i => (float)i / segmentLength)
                    .ToArray();

                facs = reversed ? Enumerable.Reverse(facs).ToArray() : facs;
            }

            return facs;
        }

        /// <summary>
        /// Paints the bar vertically, swapping width and height for a horizontal legend and then
        /// rotating the image clockwise. Either way the final image is param.Width by param.Height,
        /// and the Max end (top) lands on the right.
        /// </summary>
        private static DisplayBitmap GenBitmap(UI.LegendParameter param)
        {
            // Create colors
            List<Drawing.Color> colors = param.Colors.Select(c => Convert.ToColor(c)).ToList();

            bool isHorizontal = param.Horizontal;
            int width = isHorizontal ? param.Height : param.Width;
            int height = isHorizontal ? param.Width : param.Height;
            bool needInter = param.Continuous;

            Drawing.Bitmap image = new Drawing.Bitmap(width, height);

            // Interpolate the colors from colors
            double range = param.Max - param.Min;
            int segmentNum = param.NumSegment;
            // Reversed so that index 0 has factor 1, which puts the Max value at the top of the
            // bar.
            float[] factors = GenFactors(segmentNum, true);

            // Bands are drawn only for a non-continuous legend with at least two colors; every
            // other case uses the gradient.
            if (!needInter && colors.Count > 1)
            {
                // Calculate the color of each segment
                var values = factors.Select(f => (double)f * range + param.Min);
                // Example: 4 segments over Min 0 and Max 30 give the values 30, 20, 10, 0, colored
                // top to bottom through param.CalColor.
                List<Drawing.Color> cs = values.Select(b => Convert.ToColor(param.CalColor(b))).ToList();

                using (var g = Drawing.Graphics.FromImage(image))
                {
                    // A 200-pixel bar with 4 segments gives bands 50 pixels tall.
                    float length = (float)height / segmentNum;
                    var pen = new Drawing.Pen(Drawing.Color.Black, 1);

                    for (int i = 0; i < segmentNum; i++)
                    {
                        var brush = new Drawing.SolidBrush(cs[i]);
                        // Paint the segment.
                        float start = i * length;
                        g.FillRectangle(brush, new Drawing.RectangleF(0, start, width, length));
                    }

                    // Draw a rectangular box enclosing this legend.
                    g.DrawRectangle(pen, 0, 0, width - 1, height - 1);
                }
            }
            else
            {
                using (var g = Drawing.Graphics.FromImage(image))
                {
                    // create gradient
                    var brush = new Drawing.Drawing2D.LinearGradientBrush(new Drawing.RectangleF(0, 0, width, height), 
                        Drawing.Color.Black, Drawing.Color.Black, 90f);

                    // Create color blend to set on the brush
                    Drawing.Drawing2D.ColorBlend blend = new Drawing.Drawing2D.ColorBlend();
                    // The 90-degree gradient runs downward from position 0. Reversing the colors
                    // puts the last color at the top, the Max end, matching the discrete branch.
                    blend.Positions = GenFactors(colors.Count, false);
                    blend.Colors = Enumerable.Reverse(colors.ToArray()).ToArray();
                    brush.InterpolationColors = blend;

                    g.FillRectangle(brush, new Drawing.RectangleF(0, 0, width, height));

                    // Add line at the border of different color
                    var borderPen = new Drawing.Pen(Drawing.Color.Black, 1);

                    // Separators are drawn at every tick factor, top and bottom edges included.
                    // For example, 4 segments on 200 pixels draw lines at 200, 133.3, 66.7 and 0.
                    var breaks = factors.Select(f => f * height);
                    foreach (float hb in breaks)
                    {
                        Drawing.PointF p1;
                        Drawing.PointF p2;

                        p1 = new Drawing.PointF(0, hb);
                        p2 = new Drawing.PointF(width, hb);

                        g.DrawLine(borderPen, p1, p2);
                    }


                    // Draw a rectangular box enclosing this legend.
                    g.DrawRectangle(borderPen, 0, 0, width - 1, height - 1);
                }
            }

            if (isHorizontal)
                image.RotateFlip(Drawing.RotateFlipType.Rotate90FlipNone);

            DisplayBitmap legend = new DisplayBitmap(image);

            return legend;
        }

        /// <summary>
        /// A null mapper leaves the current labels unchanged.
        /// </summary>
        public void RemapTickLabels(Dictionary<double, string> mapper)
        {
            if (mapper == null) return;

            _legendLabels = RemapLabels(mapper);
        }

        /// <summary>
        /// Builds a format such as "0.00" for 2 places, so 3.14159 prints as 3.14; zero or negative
        /// places give "0", which rounds to a whole number.
        /// </summary>
        private static string FormatNumber(double value, int decimalPlaces)
        {
            string format = decimalPlaces > 0 ? "0." + string.Join("", Enumerable.Repeat(0, decimalPlaces)) : "0";
            return value.ToString(format);
        }

        /// <summary>
        /// Matches each label's raw value by exact double equality against the mapper keys, so keys
        /// must equal the values GenLabels computed. Unmatched labels keep their text. A mapped
        /// text that parses as a number is reformatted; for example, "12.3456" with 2 places
        /// becomes "12.35".
        /// </summary>
        private List<(float x, float y, double raw, string label)> RemapLabels(Dictionary<double, string> mapper)
        {
            List<(float x, float y, double raw, string label)> labels = new List<(float x, float y, double raw, string label)> { };

            int decimalPlaces = _legendParameter.DecimalPlaces;

            // Apply the value mapper
            foreach (var (x, y, raw, label) in _legendLabels)
            {
                if (mapper.TryGetValue(raw, out string mapped))
                {
                    // Format raw number
                    if (double.TryParse(mapped, out double number))
                        mapped = FormatNumber(number, decimalPlaces);

                    labels.Add((x, y, raw, mapped));
                }
                else
                {
                    labels.Add((x, y, raw, label));
                }
            }

            // Stored so that UpdateLabels can reapply this mapping after it regenerates the
            // labels.
            _customLabels = mapper;
            return labels;
        }

        /// <summary>
        /// Rebuilds all labels from the parameter and drops any earlier remap. It then either
        /// reapplies the stored mapper for string-valued legends or adds the out-of-range notes for
        /// numeric ones, never both.
        /// </summary>
        public void UpdateLabels(UI.LegendParameter param)
        {
            _legendLabels = GenLabels(param);

            if (param.StringValues)
            {
                RemapTickLabels(_customLabels);
            }
            else
            {
                int _ang_fontHeight = (int)(param.FontHeight * _fontScale);

                if (param.Horizontal)
                {
                    // For horizontal legends the title sits 1.5 font heights below the bar, so the
                    // notes go centered at 3 and 4.5 font heights.
                    if (param.Max < _valueMax)
                        _legendLabels.Add(((float)(param.X + param.Width / 2), param.Y + param.Height + _ang_fontHeight * 3, double.MaxValue, $"Max value: {_valueMax}"));
                    if (param.Min > _valueMin)
                        _legendLabels.Add(((float)(param.X + param.Width / 2), param.Y + param.Height + _ang_fontHeight * 4.5f, double.MaxValue, $"Min value: {_valueMin}"));
                }
                else
                {
                    // For vertical legends the title sits above the bar, so the notes start just
                    // under the bar at 1.5 and 3 font heights.
                    if (param.Max < _valueMax)
                        _legendLabels.Add(((float)param.X, param.Y + param.Height + _ang_fontHeight * 1.5f, double.MaxValue, $"Max value: {_valueMax}"));
                    if (param.Min > _valueMin)
                        _legendLabels.Add(((float)param.X, param.Y + param.Height + _ang_fontHeight * 3, double.MaxValue, $"Min value: {_valueMin}"));
                }
            }
        }

        /// <summary>
        /// Produces one tick per segment with the values Min, Min+dV, ..., Max, followed by the
        /// title, in screen pixels relative to param.X and param.Y.
        /// </summary>
        private static List<(float x, float y, double raw, string label)> GenLabels(UI.LegendParameter param)
        {
            bool isHorizontal = param.Horizontal;
            int segmentNum = param.NumSegment;
            float[] factors = GenFactors(param.NumSegment, true);
            double range = param.Max - param.Min;
            double v0 = param.Min;
            int decimalPlaces = param.DecimalPlaces;

            // Example: Min 0, Max 30 and 4 segments give dV 10 and ticks 0, 10, 20, 30; with one
            // segment only Min is labeled.
            double dV = segmentNum > 1 ? range / (segmentNum - 1) : 1;

            int height = param.Height;
            int width = param.Width;
            int dX = 0;
            int dY = 0;

            if (isHorizontal)
            {
                // In discrete mode the ticks span the width minus one unit and shift half a unit
                // to sit at band centers. For example, Width 400 with 4 segments gives x offsets
                // 50, 150, 250, 350, from Min on the left.
                int unitWidth = param.Width / segmentNum;
                width = param.Continuous ? param.Width : param.Width - unitWidth;
                dY = param.Continuous ? 0 : unitWidth / 2;
                height = 0;
                // height was just set to 0, so this is -10 and the labels sit 10 pixels above the
                // bar.
                dX = -height - 10;

                // Reverse the order of number to fit horizontal legend
                factors = Enumerable.Reverse(factors).ToArray();
            }
            else
            {
                // Example: Height 200, 4 segments, discrete, gives unitHeight 50, a spread of 150
                // and an offset of 25. That places ticks at y offsets 175, 125, 75, 25, from Min
                // at the bottom to Max at the top.
                int unitHeight = param.Height / segmentNum;
                height = param.Continuous ? param.Height : param.Height - unitHeight;
                dX = param.Continuous ? 0 : unitHeight / 2;
                width = 0;
                // dY is added to x and dX to y, so vertical labels sit 10 pixels to the right of
                // the bar.
                dY = param.Width + 10;
            }

            var labels = new List<(float x, float y, double raw, string label)>();
            for (int i = 0; i < factors.Count(); i++)
            {
                float factor = factors[i];
                double v = v0 + i * dV;
                float x = param.X + factor * width + dY;
                float y = param.Y + factor * height + dX;

                string number = FormatNumber(v, decimalPlaces);  // Raw string value
                labels.Add((x, y, v, number));
            }

            // Get title
            int _ang_fontHeight = (int)(param.FontHeight * _fontScale);
            // A non-empty unit is appended in brackets; for example, title "Temperature" with unit
            // "C" gives "Temperature [C]".
            string title = string.IsNullOrEmpty(param.Unit) ? param.Title : $"{param.Title} [{param.Unit}]";
            // Create title
            if (isHorizontal)
                labels.Add(((float)(param.X + param.Width / 2), param.Y + param.Height + _ang_fontHeight * 1.5f, double.MaxValue, title));
            else
                labels.Add(((float)param.X, (float)(param.Y - _ang_fontHeight * 1.5f), double.MaxValue, title));

            return labels;
        }

        /// <summary>
        /// Skips every viewport except the active one of the active view, so the legend is drawn
        /// once and not in each viewport.
        /// </summary>
        public void Draw(DisplayPipeline display)
        {
            var activeView = RhinoDoc.ActiveDoc.Views.ActiveView;
            bool isActiveViewport = display.Viewport.Id == activeView.ActiveViewportID;
            if (!isActiveViewport)
                return;

            // Draw the legend in the last so always visible
            var legend = this;

            UI.LegendParameter param = legend._legendParameter;
            int x0 = param.X;
            int y0 = param.Y;

            int height = _fontHeight / 2;  // Half of the height+fontheight as the start of the first text

            display.DrawBitmap(_legend, x0, y0);

            Drawing.Color fontColor = Selected ? Drawing.Color.Yellow : _fontColor;
            if (Selected)
            {
                // Rebuilds the labels on each frame while selected, so they follow any change to
                // the parameter.
                UpdateLabels(param);
            }

            foreach (var (x, y, _, label) in _legendLabels)
            {
                // Each label is raised by half the font height. Draw2dText centers the text on the
                // point for horizontal legends and left-aligns it for vertical ones.
                Point2d p = new Point2d(x, y - height);
                display.Draw2dText(label, fontColor, p, param.Horizontal, _fontHeight);
            }
        }

        /// <summary>
        /// Subtracting relativeVector from the cursor point gives the new top-left corner. That
        /// corner is clamped to the view bounds shrunk by 10 pixels per side; for example, an 800
        /// by 600 view allows x from 0 to 780 and y from 0 to 580. Only the corner is clamped.
        /// </summary>
        public void OnLegendMove(RhinoView view, Drawing.Point newLocation, Drawing.Point relativeVector)
        {
            // Moves the legend over as the cursor is dragged.
            Drawing.Point newPosition = newLocation;
            Drawing.Point deltaPosition = relativeVector;
            int x = newPosition.X - deltaPosition.X;
            int y = newPosition.Y - deltaPosition.Y;

            Drawing.Rectangle r = view.Bounds;
            r.Inflate(-10, -10);
            x = Math.Min(r.Width, Math.Max(x, 0));
            y = Math.Min(r.Height, Math.Max(y, 0));

            Relocate(x, y);

            view.Redraw();  //Redraw to show the legend in each direction
        }

        /// <summary>
        /// Uses the event's view and its cursor point in viewport coordinates.
        /// </summary>
        public void OnLegendMove(MouseCallbackEventArgs e, Drawing.Point relativeVector)
        {
            OnLegendMove(e.View, e.ViewportPoint, relativeVector);
        }


        /// <summary>
        /// Does nothing after disposal. The bitmap needs no change because Draw places it at
        /// param.X and param.Y.
        /// </summary>
        public void Relocate(int x, int y)
        {
            if (_legendParameter == null) return;
            _legendParameter.X = x;
            _legendParameter.Y = y;
            // The labels follow the bar.
            UpdateLabels(_legendParameter);
        }

        /// <summary>
        /// After this, Boundary returns Empty and Relocate does nothing.
        /// </summary>
        private void DisposeHelper()
        {
            _legend?.Dispose();
            _legendParameter = null;
            _legendLabels = null;
            _disposed = true;
        }

        /// <summary>
        /// Repeated calls return early through _disposed.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            DisposeHelper();
            GC.SuppressFinalize(this);
        }
    }
}
