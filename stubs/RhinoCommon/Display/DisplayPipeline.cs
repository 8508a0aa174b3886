// Stand-in for RhinoCommon (the CAD host's API): the display pipeline, conduits and drawing data. A view redraw runs
// one drawing pass (the drawing events and the enabled conduits), but nothing is drawn here: every Draw call does
// nothing. Plain replacement, see README.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
    /// <summary>Point marker styles.</summary>
    public enum PointStyle
    {
        /// <summary>A cross.</summary>
        X = 3,
        /// <summary>A round control point.</summary>
        RoundControlPoint = 5,
        /// <summary>A round active point.</summary>
        RoundActivePoint = 6,
    }

    /// <summary>A material for shaded drawing.</summary>
    public class DisplayMaterial
    {
        /// <summary>An opaque white material.</summary>
        public DisplayMaterial() : this(Color.White, 0.0)
        {
        }

        /// <summary>An opaque material of a colour.</summary>
        public DisplayMaterial(Color diffuse) : this(diffuse, 0.0)
        {
        }

        /// <summary>A material of a colour and transparency (0 opaque, 1 clear).</summary>
        public DisplayMaterial(Color diffuse, double transparency)
        {
            Diffuse = diffuse;
            BackDiffuse = diffuse;
            Transparency = transparency;
        }

        /// <summary>Front colour.</summary>
        public Color Diffuse { get; set; }

        /// <summary>Back colour.</summary>
        public Color BackDiffuse { get; set; }

        /// <summary>Transparency, 0 opaque to 1 clear.</summary>
        public double Transparency { get; set; }

        /// <summary>True when front and back differ.</summary>
        public bool IsTwoSided { get; set; }
    }

    /// <summary>A bitmap prepared for drawing.</summary>
    public class DisplayBitmap : IDisposable
    {
        /// <summary>Wraps a bitmap.</summary>
        public DisplayBitmap(Bitmap bitmap)
        {
        }

        /// <summary>Releases the bitmap reference.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>Text placed on a plane in the model.</summary>
    public class Text3d
    {
        /// <summary>Text of a height on a plane.</summary>
        public Text3d(string text, Plane plane, double height)
        {
            Text = text;
            TextPlane = plane;
            Height = height;
        }

        /// <summary>The text shown.</summary>
        public string Text { get; set; }

        /// <summary>The plane of the text.</summary>
        public Plane TextPlane { get; set; }

        /// <summary>The text height.</summary>
        public double Height { get; set; }

        /// <summary>The font's face name.</summary>
        public string FontFace { get; set; }

        /// <summary>True for bold text.</summary>
        public bool Bold { get; set; }

        /// <summary>True for italic text.</summary>
        public bool Italic { get; set; }
    }

    /// <summary>Draws into a viewport; nothing is drawn here.</summary>
    public class DisplayPipeline
    {
        internal DisplayPipeline(RhinoViewport viewport)
        {
            Viewport = viewport;
        }

        /// <summary>Raised before transparent objects are drawn.</summary>
        public static event EventHandler<DrawEventArgs> PreDrawTransparentObjects;

        /// <summary>Raised after the objects are drawn.</summary>
        public static event EventHandler<DrawEventArgs> PostDrawObjects;

        /// <summary>The viewport drawn into.</summary>
        public RhinoViewport Viewport { get; }

        /// <summary>True during the wireframe pass.</summary>
        public bool DrawingWires { get; internal set; }

        /// <summary>True during the shaded pass.</summary>
        public bool DrawingSurfaces { get; internal set; }

        /// <summary>True when the pipeline can shade.</summary>
        public bool SupportsShading => true;

        /// <summary>Default curve thickness in pixels.</summary>
        public int DefaultCurveThickness => 1;

        /// <summary>Draws a line.</summary>
        public void DrawLine(Line line, Color color)
        {
        }

        /// <summary>Draws a line.</summary>
        public void DrawLine(Line line, Color color, int thickness)
        {
        }

        /// <summary>Draws lines.</summary>
        public void DrawLines(IEnumerable<Line> lines, Color color, int thickness)
        {
        }

        /// <summary>Draws a polyline.</summary>
        public void DrawPolyline(IEnumerable<Point3d> polyline, Color color)
        {
        }

        /// <summary>Draws a curve.</summary>
        public void DrawCurve(Curve curve, Color color)
        {
        }

        /// <summary>Draws a curve.</summary>
        public void DrawCurve(Curve curve, Color color, int thickness)
        {
        }

        /// <summary>Draws an arrow.</summary>
        public void DrawArrow(Line line, Color color, double screenSize, double relativeSize)
        {
        }

        /// <summary>Draws a direction arrow.</summary>
        public void DrawDirectionArrow(Point3d anchor, Vector3d direction, Color color)
        {
        }

        /// <summary>Draws a point.</summary>
        public void DrawPoint(Point3d point, PointStyle style, int radius, Color color)
        {
        }

        /// <summary>Draws points.</summary>
        public void DrawPoints(IEnumerable<Point3d> points, PointStyle style, int pointSize, Color color)
        {
        }

        /// <summary>Draws brep edges.</summary>
        public void DrawBrepWires(Brep brep, Color color)
        {
        }

        /// <summary>Draws brep edges and isocurves.</summary>
        public void DrawBrepWires(Brep brep, Color color, int wireDensity)
        {
        }

        /// <summary>Draws a shaded brep.</summary>
        public void DrawBrepShaded(Brep brep, DisplayMaterial material)
        {
        }

        /// <summary>Draws a shaded mesh.</summary>
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material)
        {
        }

        /// <summary>Draws a mesh with its vertex colours.</summary>
        public void DrawMeshFalseColors(Mesh mesh)
        {
        }

        /// <summary>Draws screen text at a model point.</summary>
        public void Draw2dText(string text, Color color, Point3d worldLocation, bool middleJustified)
        {
        }

        /// <summary>Draws screen text at a screen point.</summary>
        public void Draw2dText(string text, Color color, Point2d screenLocation, bool middleJustified, int height)
        {
        }

        /// <summary>Draws model text.</summary>
        public void Draw3dText(Text3d text, Color color)
        {
        }

        /// <summary>Draws a screen rectangle.</summary>
        public void Draw2dRectangle(Rectangle rectangle, Color strokeColor, int thickness, Color fillColor)
        {
        }

        /// <summary>Draws a bitmap at a screen position.</summary>
        public void DrawBitmap(DisplayBitmap bitmap, int left, int top)
        {
        }

        /// <summary>Draws a construction plane.</summary>
        public void DrawConstructionPlane(ConstructionPlane constructionPlane)
        {
        }

        // Raises the events of the pass that draws the objects: transparent objects, then after the objects.
        internal static void RaiseDrawObjects(DrawEventArgs e)
        {
            PreDrawTransparentObjects?.Invoke(null, e);
            PostDrawObjects?.Invoke(null, e);
        }
    }

    /// <summary>Event data of a drawing pass.</summary>
    public class DrawEventArgs : EventArgs
    {
        internal DrawEventArgs(RhinoViewport viewport)
        {
            Viewport = viewport;
            Display = new DisplayPipeline(viewport);
        }

        /// <summary>The pipeline to draw with.</summary>
        public DisplayPipeline Display { get; }

        /// <summary>The viewport.</summary>
        public RhinoViewport Viewport { get; }

        /// <summary>The document drawn.</summary>
        public RhinoDoc RhinoDoc => Viewport?.ParentView.Document;
    }

    /// <summary>Event data of computing the box of what a conduit draws.</summary>
    public class CalculateBoundingBoxEventArgs : DrawEventArgs
    {
        internal CalculateBoundingBoxEventArgs(RhinoViewport viewport) : base(viewport)
        {
        }

        /// <summary>Adds a box to the drawn extents.</summary>
        public void IncludeBoundingBox(BoundingBox box)
        {
        }
    }

    /// <summary>Draws extra content in the views; nothing is drawn here.</summary>
    public class DisplayConduit
    {
        private static readonly List<DisplayConduit> s_enabled = new List<DisplayConduit>();

        /// <summary>True when the conduit takes part in drawing.</summary>
        public bool Enabled
        {
            get => s_enabled.Contains(this);
            set
            {
                s_enabled.Remove(this);
                if (value)
                {
                    s_enabled.Add(this);
                }
            }
        }

        // Host side: one drawing pass on a viewport – the enabled conduits and the pipeline's events, in drawing order.
        internal static void DrawPass(RhinoViewport viewport)
        {
            var conduits = s_enabled.ToList();
            var e = new DrawEventArgs(viewport);
            conduits.ForEach(c => c.CalculateBoundingBox(new CalculateBoundingBoxEventArgs(viewport)));
            conduits.ForEach(c => c.PreDrawObjects(e));
            DisplayPipeline.RaiseDrawObjects(e);
            conduits.ForEach(c => c.PostDrawObjects(e));
            conduits.ForEach(c => c.DrawForeground(e));
            conduits.ForEach(c => c.DrawOverlay(e));
        }

        /// <summary>Computes the box of what the conduit draws.</summary>
        protected virtual void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
        }

        /// <summary>Draws before the objects.</summary>
        protected virtual void PreDrawObjects(DrawEventArgs e)
        {
        }

        /// <summary>Draws after the objects.</summary>
        protected virtual void PostDrawObjects(DrawEventArgs e)
        {
        }

        /// <summary>Draws in front of everything.</summary>
        protected virtual void DrawForeground(DrawEventArgs e)
        {
        }

        /// <summary>Draws the overlay.</summary>
        protected virtual void DrawOverlay(DrawEventArgs e)
        {
        }
    }
}
