/*
 * Snaps 3D points onto a grid. X, Y and Z are each snapped independently to listed axis values, to
 * a rounded step, to both or not at all. CustomVerticalAxes can override X and Y by pulling a
 * point onto a nearby line in plan. Threshod is both the matching tolerance and the rounding step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Core
{
    /// <summary>
    /// Class for snapping to coorinate grid based on values of 
    /// X, Y, Z and CustomVerticalAxes
    /// </summary>
    public class SnapGridSystem
    {
        public enum SnapOptions
        {
            None,
            Custom,
            RoundToThreshod,
            Both
        }

        public List<Double> XAxes { get; set; }
        public SnapOptions OptionX { get; set; }

        public List<Double> YAxes { get; set; }
        public SnapOptions OptionY { get; set; }
        public List<Double> ZAxes { get; set; }
        public SnapOptions OptionZ { get; set; }

        public double Threshod { get; set; }

        /// <summary>
        /// Assigning this public field directly skips the flattening and length filtering done by
        /// the property setter.
        /// </summary>
        public List<Line> _customVerticalAxes;
        public List<Line> CustomVerticalAxes 
        { 
            get
            {
                return _customVerticalAxes;
            }
            set
            {
                // Lines are filtered using the Threshod value current at assignment, so changing
                // Threshod afterwards does not refilter them.
                _customVerticalAxes = GetValidXYAxes(value, Threshod);
            }
        }

        public SnapGridSystem()
        {
            XAxes = new List<Double>();
            YAxes = new List<Double>();
            ZAxes = new List<Double>();
            OptionX = SnapOptions.None;
            OptionY = SnapOptions.None;
            OptionZ = SnapOptions.None;
            Threshod = 0.1;
        }
        /// <summary>
        /// Custom leaves v unchanged when no target is within tol, while Both rounds only when no
        /// target matches. Example with tol 0.1 and targets {2.0, 2.5}: 2.04 becomes 2.0 under
        /// either option, but 2.3 stays 2.3 under Custom and goes to 2.3.ClosestNumber(0.1) under
        /// Both.
        /// </summary>
        private static double Snap(double v, List<double> targets, double tol, SnapOptions option)
        {
            double res = v;
            switch (option)
            {
                case SnapOptions.None:
                    res = v;
                    break;
                case SnapOptions.Custom:
                    eq(v, targets, out double value);
                    res = value;
                    break;
                case SnapOptions.RoundToThreshod:
                    res = v.ClosestNumber(tol);
                    break;
                case SnapOptions.Both:
                    if (eq(v, targets, out double v1)) res = v1;
                    else
                        res = v.ClosestNumber(tol);
                    break;
                default:
                    break;
            }
            return res;

            // Takes the first target in list order that is within tol, not the nearest one: with
            // tol 0.1 and targets {2.0, 2.1}, 2.06 snaps to 2.0.
            bool eq(double value, List<double> t, out double snapped)
            {
                snapped = value;
                if (t == null || !t.Any())
                    return false;

                bool found = false;
                foreach (var item in t)
                {
                    found = Math.Abs(item - value) <= tol;
                    if (found)
                    {
                        snapped = item;
                        break;
                    }
                }
                return found;
            }
        }

        /// <summary>
        /// Needs at least three entries (x, y, z); any extra entries are dropped from the result.
        /// </summary>
        public List<double> Snap(List<double> pt)
        {
            Point3d p = Snap(new Point3d(pt[0], pt[1], pt[2]));
            return new List<double>() { p.X, p.Y, p.Z };
        }

        public Point3d Snap(Point3d pt)
        {
            Point3d result = pt;
            double tol = Threshod;

            // A hit on a custom vertical axis replaces X and Y together, and OptionX and OptionY
            // are then ignored; Z is snapped in either case.
            if(ProjectXY(pt, out Point3d projectedPt))
            {
                result = projectedPt;
            }
            else
            {
                double x = Snap(pt.X, XAxes, tol, OptionX);
                double y = Snap(pt.Y, YAxes, tol, OptionY);
                result.X = x;
                result.Y = y;
            }

            double z = Snap(pt.Z, ZAxes, tol, OptionZ);
                result.Z = z;
            return result;
        }

        public bool ProjectXY(Line line,Point3d pt, out Point3d projectedPt)
        {
            projectedPt = pt;
            var l = line;
            if (!l.IsValid)
                return false;

            var ptOnXY = pt; ptOnXY.Z = 0;
            // With limitToFiniteSegment set to false, the axis acts as an infinite line, so points
            // beyond its endpoints still project onto it when within Threshod. The point's own Z
            // is restored on the result.
            var p = l.ClosestPoint(ptOnXY, false);
            var distance = p.DistanceTo(ptOnXY);
            if (distance <= Threshod)
            {
                p.Z = pt.Z;
                projectedPt = p;
                return true;
            }
            else
                return false;

        }
        public bool ProjectXY(Point3d pt, out Point3d projectedPt)
        {
            projectedPt = pt;
            var lines = CustomVerticalAxes;
            projectedPt = pt;
            if (lines == null || !lines.Any())
                return false;
            // The first axis in list order within Threshod wins, not the closest one.
            foreach (var l in lines)
            {
                if(ProjectXY(l, pt, out Point3d prjpt))
                {
                    projectedPt = prjpt;
                    return true;
                }
            }
            return false;
        }




        /// <summary>
        /// Invalid lines are skipped and the rest are flattened to Z = 0. Lines shorter than tol
        /// after flattening are dropped, so a purely vertical line, whose plan length is 0, never
        /// becomes an axis. Null input yields an empty list.
        /// </summary>
        public static List<Line> GetValidXYAxes(IEnumerable<Line> lines, double tol)
        {
            List<Line> validLines = new List<Line>();
            if (lines == null)
                return validLines;
            foreach (var l in lines)
            {
                if (!l.IsValid)
                    continue;
                Line m = l;
                m.FromZ = 0;
                m.ToZ = 0;
                if (m.Length < tol)
                    continue;
                validLines.Add(m);
            }
            return validLines;
        }
    }
}
