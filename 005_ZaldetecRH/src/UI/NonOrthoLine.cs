/*
 * NonOrthoLine holds one line segment with its parent object id, its length rounded to five
 * places, its two endpoints and a note of how far it leans from the nearer axis of a plane.
 * DisplayNonPrhogonals is a Rhino display conduit that, after objects are drawn, draws these lines
 * and points in magenta, the selected line in yellow, and the X and Y axes of the view model's
 * plane.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Rhino.Display;
using Rhino.Geometry;

namespace Zaldetec.RH.UI
{
  internal class NonOrthoLine
  {
    public double Length { get; }

    public string AngleNote { get; }

    public Plane Plane { get; }

    public Line Line { get; }

    public List<Point3d> Points { get; }

    public Guid ParentID { get; }

    public NonOrthoLine(Guid parentID, Line line, Plane plane)
    {
      ParentID = parentID;
      Line = line;
      Length = Math.Round(line.Length, 5);
      Points = new List<Point3d>() { line.PointAt(0), line.PointAt(1) };
      Plane = plane;
      var vector = line.Direction;
      // Taking the smaller angle to the axis and to the reversed axis makes the result ignore
      // which way the line points. The radians are converted to degrees and rounded to two places.
      var angleX = Math.Round(Math.Min(GeometryBaseExtension.CalAngle(vector, plane.XAxis),GeometryBaseExtension.CalAngle(vector, -plane.XAxis)) /Math.PI * 180, 2);
      var angleY = Math.Round(Math.Min(GeometryBaseExtension.CalAngle(vector, plane.YAxis), GeometryBaseExtension.CalAngle(vector, -plane.YAxis))/ Math.PI * 180, 2);
      if (angleX < angleY)
      {
        AngleNote = $"{angleX} to X";
      }
      else
      {
        AngleNote = $"{angleY} to Y";
      }
    }

    /// <summary>
    /// The box covers only the two endpoints and is rebuilt on every read.
    /// </summary>
    public BoundingBox BoundingBox => new BoundingBox(Points);

    public override string ToString()
    {
      return $"Line (A: {AngleNote}; L: {Length})";
    }
  }

  internal class DisplayNonPrhogonals : DisplayConduit
  {

    internal List<Line> Lines = new List<Line>();

    internal List<Point3d> Points = new List<Point3d>();

    /// <summary>
    /// Line.Unset is not valid, so no highlight is drawn until a line is assigned.
    /// </summary>
    internal Line SelectedLine = Line.Unset;
    private System.Drawing.Color _magenta = System.Drawing.Color.Magenta;
    private System.Drawing.Color _red = System.Drawing.Color.DarkRed;
    private System.Drawing.Color _green = System.Drawing.Color.DarkGreen;
    private System.Drawing.Color _yellow = System.Drawing.Color.Yellow;
    public DisplayNonPrhogonals() : base()
    {
    }

    protected override void PostDrawObjects(DrawEventArgs e)
    {
      base.PostDrawObjects(e);     
      // Drawn lines are two pixels thicker than the viewport's default curve thickness.
      var thickness = e.Display.DefaultCurveThickness + 2;
      var color = _magenta;
      if (Lines != null)
      {
        e.Display.DrawLines(Lines, color, thickness);
      }
      if (Points != null)
      {
        e.Display.DrawPoints(Points, PointStyle.RoundControlPoint, 2, color);
      }
      if (SelectedLine.IsValid)
      {
        e.Display.DrawLine(SelectedLine, _yellow, thickness);
      }

      // The plane is read from the view model's static Instance on every redraw.
      var plane = Check2DOrthogonalPanelViewModel.Instance.Plane;
      DrawPlane( e, plane);
    }

    private void DrawPlane(DrawEventArgs e, Plane p)
    {
      // The axis arrows are 10 model units long whatever the zoom level.
      var scale = 10;
      var xVector = p.XAxis * scale;
      var yVector = p.YAxis * scale;

      var lineX = new Line(p.Origin, xVector);
      var lineY = new Line(p.Origin, yVector);


      // Draw the plane's X and Y axes.
      e.Display.DrawArrow(lineX, _red, 0, 0.15);
      e.Display.DrawArrow(lineY, _green, 0, 0.15);
    }


    /// <summary>
    /// Only the lines and points are emptied; SelectedLine stays as it was.
    /// </summary>
    public void Clear()
    {
      Points.Clear();
      Lines.Clear();
    }
  }
}
