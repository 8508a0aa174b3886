using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using HoneybeeSchema;
using HoneybeeSchema.Energy;

namespace Core
{
    /// <summary>
    /// Geometry helpers on Rhino objects: room validation, planar cleaning, 2D plan tools and small
    /// vector, box and face tests used across the plug-in.
    /// </summary>
    public static class GeometryBaseExtension
    {
        /// <summary>One degree, for the tests that take no angle tolerance.</summary>
        private const double _angleTolerance = Math.PI / 180;

        /// <summary>Distance below which a point counts as not moved.</summary>
        private const double _zeroTolerance = 1e-9;

        /// <summary>
        /// A geometry together with the attributes it will be baked with.
        /// </summary>
        public class ObjWithAtt<T>
        {
            public T Geo { get; set; }
            public ObjectAttributes Att { get; set; }

            public ObjWithAtt(T geo, ObjectAttributes att)
            {
                Geo = geo;
                Att = att;
            }
        }

        #region Room validation
        /// <summary>
        /// Throws InValidHBObj when the brep is not a valid room: a valid, closed polysurface whose
        /// faces are all planar within the tolerance. Returns true otherwise.
        /// </summary>
        public static bool CheckIfRoomBrepObjectValid(this Brep brep, double tolerance)
        {
            if (!CheckIfRoomBrepObjectValid(brep, tolerance, out var err))
                throw err;
            return true;
        }

        /// <summary>
        /// Same test as the throwing form; the error is returned instead (null when valid).
        /// </summary>
        public static bool CheckIfRoomBrepObjectValid(this Brep brep, double tolerance, out InValidHBObj error)
        {
            error = null;
            if (brep == null)
                throw new ArgumentNullException(nameof(brep));

            if (!brep.IsValid)
                error = new InValidHBObj(brep, "Invalid geometry", "The room geometry is not a valid polysurface.");
            else if (!brep.IsSolid)
                error = new InValidHBObj(brep, "Not a closed volume", "The room geometry has naked edges, it must be a closed polysurface.");
            else if (brep.Faces.Any(f => !f.IsPlanar(tolerance)))
                error = new InValidHBObj(brep, "Non-planar face", $"All faces of a room must be planar within the tolerance {tolerance}.");

            return error == null;
        }
        #endregion

        #region Planar faces
        /// <summary>
        /// True for a brep of one face that is planar within the tolerance.
        /// </summary>
        public static bool IsSinglePlanar(this Brep brep, double tolerance)
        {
            if (brep == null || !brep.IsValid || brep.Faces.Count != 1)
                return false;
            return brep.Faces[0].IsPlanar(tolerance);
        }

        /// <summary>
        /// A single planar face brep from a face. A planar face is duplicated with its user data; a
        /// face out of plane is projected onto its fitting plane and rebuilt from its loops.
        /// </summary>
        public static Brep ToPlanarBrep(this BrepFace face, double absoluteTolerance, double angleTolerance)
        {
            if (face.IsPlanar(absoluteTolerance))
                return face.DuplicateFace(false);

            // The plane through the loop average with the face normal fits a slightly warped face.
            var loops = face.ToPolyline(absoluteTolerance);
            var pts = loops.SelectMany(l => l.Take(l.Count - 1)).ToList();
            var origin = new Point3d(pts.Average(p => p.X), pts.Average(p => p.Y), pts.Average(p => p.Z));
            var plane = new Plane(origin, face.NormalAt(0.5, 0.5));
            var curves = loops.Select(l => (Curve)new PolylineCurve(l.Select(p => plane.ClosestPoint(p))));
            var brep = Brep.CreatePlanarBreps(curves, absoluteTolerance)?.FirstOrDefault();
            if (brep == null)
                throw new ArgumentException("ToPlanarBrep(): failed to create a planar face from the input face!");

            foreach (var item in face.UserDictionary)
                brep.Faces[0].UserDictionary.Set(item.Key, item.Value);
            return brep;
        }

        /// <summary>
        /// The brep with every face planar (see ToPlanarBrep). A brep already planar is duplicated.
        /// </summary>
        public static Brep ToAllPlaneBrep(this Brep brep, double tolerance)
        {
            if (brep.Faces.All(f => f.IsPlanar(tolerance)))
                return brep.DuplicateBrep();

            var faces = brep.Faces.Select(f => f.ToPlanarBrep(tolerance, _angleTolerance)).ToList();
            var joined = Brep.JoinBreps(faces, tolerance);
            return joined.Length == 1 ? joined[0] : Brep.MergeBreps(faces, tolerance);
        }

        /// <summary>
        /// A single face is made planar; a brep of several faces gets all its faces planar.
        /// </summary>
        public static Brep ToAllPlaneFace(this Brep brep, double tolerance, double angleTolerance)
        {
            if (brep.Faces.Count == 1)
                return brep.Faces[0].ToPlanarBrep(tolerance, angleTolerance);
            return brep.ToAllPlaneBrep(tolerance);
        }

        /// <summary>
        /// Cleans a child brep (aperture, door) to one planar face: coplanar faces are merged first.
        /// Returns null when it does not reduce to a single planar face.
        /// </summary>
        public static Brep CleanPlanarBrep(this Brep brep, double tolerance, double angleTolerance)
        {
            if (brep == null || !brep.IsValid)
                return null;

            var cleaned = brep.DuplicateBrep();
            if (cleaned.Faces.Count > 1)
                cleaned.MergeCoplanarFaces(tolerance, angleTolerance);

            if (cleaned.Faces.Count != 1 || !cleaned.Faces[0].IsPlanar(tolerance))
                return null;
            return cleaned;
        }

        /// <summary>
        /// Flips the brep when its first face points away from the given face, so both face the same
        /// side. The input is left as it is.
        /// </summary>
        public static Brep MatchFaceNormalAs(this Brep brep, BrepFace face, double tolerance)
        {
            var result = brep.DuplicateBrep();
            var target = face.NormalAt(0.5, 0.5);
            var current = result.Faces[0].NormalAt(0.5, 0.5);
            if (current * target < 0)
                result.Flip();
            return result;
        }

        /// <summary>
        /// The loops of a face as closed polylines (outer loop first), consecutive points closer than
        /// the tolerance merged.
        /// </summary>
        public static List<Polyline> ToPolyline(this BrepFace face, double tolerance)
        {
            var result = new List<Polyline>();
            foreach (var loop in face.Loops)
            {
                var pts = loop.To3dCurve().GetCurveAllPoints(tolerance);
                if (pts.Count > 1 && pts[0].DistanceTo(pts[pts.Count - 1]) <= tolerance)
                    pts.RemoveAt(pts.Count - 1);
                if (pts.Count < 3)
                    continue;
                pts.Add(pts[0]);
                result.Add(new Polyline(pts));
            }
            return result;
        }

        /// <summary>
        /// Joins the breps; true when they make one closed brep, which is returned.
        /// </summary>
        public static bool JoinToSolid(this List<Brep> breps, double tolerance, out Brep solid)
        {
            var joined = Brep.JoinBreps(breps, tolerance);
            solid = joined.Length == 1 && joined[0].IsSolid ? joined[0] : null;
            return solid != null;
        }

        /// <summary>
        /// A point surely on the face: the centroid of its largest mesh triangle.
        /// </summary>
        public static Point3d GetOnePointOnFace(this BrepFace face)
        {
            var mesh = Mesh.CreateFromBrep(face.DuplicateFace(false), MeshingParameters.Minimal)?.FirstOrDefault();
            if (mesh == null || mesh.Faces.Count == 0)
                return AreaMassProperties.Compute(face).Centroid;

            var best = Enumerable.Range(0, mesh.Faces.Count).OrderByDescending(i =>
            {
                var f = mesh.Faces[i];
                return Vector3d.CrossProduct(mesh.Vertices[f.B] - (Point3d)mesh.Vertices[f.A], mesh.Vertices[f.C] - (Point3d)mesh.Vertices[f.A]).Length;
            }).First();
            return mesh.Faces.GetFaceCenter(best);
        }

        /// <summary>
        /// True when a point of this face (GetOnePointOnFace) lies on the other face within the
        /// active document's tolerance.
        /// </summary>
        public static bool HasOnePointOnFace(this BrepFace face, BrepFace otherFace)
        {
            var tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.01;
            var pt = face.GetOnePointOnFace();
            return otherFace.DuplicateFace(false).ClosestPoint(pt).DistanceTo(pt) <= tol;
        }

        /// <summary>
        /// True when every vertex of this face lies within the tolerance of the other face's plane.
        /// Opposite normals count only with allowFlipped; checkBothWays also tests the other face's
        /// vertices against this plane.
        /// </summary>
        public static bool IsCoplanar(this BrepFace face, BrepFace otherFace, double tolerance, bool allowFlipped, bool checkBothWays)
        {
            if (!allowFlipped && face.NormalAt(0.5, 0.5) * otherFace.NormalAt(0.5, 0.5) < 0)
                return false;

            bool OnPlane(BrepFace a, BrepFace b)
            {
                var plane = new Plane(b.ToPolyline(tolerance).First()[0], b.NormalAt(0.5, 0.5));
                return a.ToPolyline(tolerance).SelectMany(l => l).All(p => Math.Abs(plane.DistanceTo(p)) <= tolerance);
            }

            return OnPlane(face, otherFace) && (!checkBothWays || OnPlane(otherFace, face));
        }

        /// <summary>
        /// True when every vertex of the brep lies on the face (inside or on its edges) within the
        /// tolerance.
        /// </summary>
        public static bool IsBrepInside(this BrepFace face, Brep brep, double tolerance)
        {
            var host = face.DuplicateFace(false);
            return brep.Faces.SelectMany(f => f.ToPolyline(tolerance)).SelectMany(l => l)
                .All(p => host.ClosestPoint(p).DistanceTo(p) <= tolerance);
        }
        #endregion

        #region Boxes, vectors, curves
        /// <summary>
        /// True when the two boxes overlap or are closer than the tolerance.
        /// </summary>
        public static bool isIntersected(this BoundingBox box, BoundingBox otherBox, double tolerance)
        {
            if (!box.IsValid || !otherBox.IsValid)
                return false;
            return box.Min.X <= otherBox.Max.X + tolerance && otherBox.Min.X <= box.Max.X + tolerance
                && box.Min.Y <= otherBox.Max.Y + tolerance && otherBox.Min.Y <= box.Max.Y + tolerance
                && box.Min.Z <= otherBox.Max.Z + tolerance && otherBox.Min.Z <= box.Max.Z + tolerance;
        }

        /// <summary>
        /// Angle between two vectors in radians (0 to pi); 0 when either is zero.
        /// </summary>
        public static double CalAngle(Vector3d a, Vector3d b)
        {
            var length = a.Length * b.Length;
            if (length <= 0)
                return 0;
            var cos = Math.Max(-1, Math.Min(1, (a * b) / length));
            return Math.Acos(cos);
        }

        /// <summary>
        /// True when the line runs along the plane's X or Y axis (either way) within the angle in
        /// radians. A line with no length counts as orthogonal.
        /// </summary>
        public static bool IsOrthogonal(this Line line, Plane plane, double angleTolerance)
        {
            var dir = line.Direction;
            if (dir.IsTiny())
                return true;
            var axes = new[] { plane.XAxis, -plane.XAxis, plane.YAxis, -plane.YAxis };
            return axes.Any(a => CalAngle(dir, a) <= angleTolerance);
        }

        /// <summary>
        /// The vertices of a curve, consecutive points closer than the tolerance merged. A closed
        /// curve keeps its closing point.
        /// </summary>
        public static List<Point3d> GetCurveAllPoints(this Curve curve, double tolerance)
        {
            var result = new List<Point3d>();
            if (curve == null || !curve.TryGetPolyline(out var polyline))
                return result;
            foreach (var p in polyline)
            {
                if (result.Count == 0 || result[result.Count - 1].DistanceTo(p) > tolerance)
                    result.Add(p);
            }
            if (curve.IsClosed && result.Count > 1 && result[0] != result[result.Count - 1])
                result[result.Count - 1] = result[0];
            return result;
        }

        /// <summary>
        /// The straight segments of a curve, segments shorter than the tolerance left out.
        /// </summary>
        public static IEnumerable<Line> GetCurveAllSegments(this Curve curve, double tolerance)
        {
            var pts = curve.GetCurveAllPoints(tolerance);
            return new Polyline(pts).GetSegments().Where(l => l.Length > tolerance).ToList();
        }

        /// <summary>
        /// Rounds a value to the nearest multiple of the step; a step of zero or less keeps it.
        /// </summary>
        public static double ClosestNumber(this double value, double step)
        {
            if (step <= 0)
                return value;
            return Math.Round(Math.Round(value / step) * step, 10);
        }
        #endregion

        #region Document helpers
        /// <summary>
        /// Selects the referenced objects in the active document and redraws.
        /// </summary>
        public static void SelectHighlight(this IEnumerable<ObjRef> objRefs)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null || objRefs == null)
                return;
            doc.Objects.Select(objRefs, true);
            doc.Views.Redraw();
        }

        /// <summary>
        /// Selects the referenced object in the active document and redraws.
        /// </summary>
        public static void SelectHighlight(this ObjRef objRef)
        {
            new[] { objRef }.SelectHighlight();
        }

        /// <summary>
        /// Name of the object's layer, or an empty string when it is not in a document.
        /// </summary>
        public static string GetLayerName(this RhinoObject obj)
        {
            var index = obj?.Attributes.LayerIndex ?? -1;
            var layer = obj?.Document?.Layers.FirstOrDefault(l => l.Index == index);
            return layer?.Name ?? string.Empty;
        }

        /// <summary>
        /// Adds the value, or overwrites it when the key exists. True when the key was new.
        /// </summary>
        public static bool TryAddUpdate<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            var isNew = !dictionary.ContainsKey(key);
            dictionary[key] = value;
            return isNew;
        }

        /// <summary>
        /// The construction with its layers in reverse order, used on the other side of an interior
        /// face. Null for construction kinds without layers.
        /// </summary>
        public static IConstruction GenReversedConstruction(this IConstruction construction)
        {
            var id = $"{construction.Identifier}_Rev";
            var name = $"{construction.DisplayName ?? construction.Identifier} Reversed";
            switch (construction)
            {
                case OpaqueConstructionAbridged opaque:
                    return new OpaqueConstructionAbridged(id, Reverse(opaque.Materials), name);
                case WindowConstructionAbridged window:
                    return new WindowConstructionAbridged(id, Reverse(window.Materials), name);
                default:
                    return null;
            }

            List<string> Reverse(List<string> materials) => (materials ?? new List<string>()).AsEnumerable().Reverse().ToList();
        }
        #endregion

        #region 2D plans
        /// <summary>
        /// Extrudes closed planar curves upwards into closed breps, keeping each curve's attributes.
        /// The height is the global one, or with useLocalHeight the distance to the next plan level
        /// above the curve (curves grouped by elevation), when there is one.
        /// </summary>
        public static List<ObjWithAtt<Brep>> ExtrudeCurves(this List<CurveObject> curves, double height, bool useLocalHeight, double tolerance)
        {
            var levels = new List<double>();
            foreach (var z in curves.Select(c => c.CurveGeometry.PointAtStart.Z).OrderBy(z => z))
            {
                if (!levels.Any() || z - levels.Last() > tolerance)
                    levels.Add(z);
            }

            var result = new List<ObjWithAtt<Brep>>();
            foreach (var obj in curves)
            {
                var curve = obj.CurveGeometry;
                if (!curve.IsClosed || !curve.IsPlanar(tolerance))
                    continue;

                var z = curve.PointAtStart.Z;
                var next = levels.Where(l => l > z + tolerance).DefaultIfEmpty(double.NaN).First();
                var h = useLocalHeight && !double.IsNaN(next) ? next - z : height;
                var brep = ExtrudeCurve(curve, h, tolerance);
                if (brep != null)
                    result.Add(new ObjWithAtt<Brep>(brep, obj.Attributes.Duplicate()));
            }
            return result;
        }

        /// <summary>
        /// A closed brep from a closed planar curve moved up by the height: bottom, top and one side
        /// face per segment. Null when it does not close.
        /// </summary>
        private static Brep ExtrudeCurve(Curve curve, double height, double tolerance)
        {
            if (height <= tolerance)
                return null;
            var pts = curve.GetCurveAllPoints(tolerance);
            var up = new Vector3d(0, 0, height);
            var faces = new List<Curve>
            {
                new PolylineCurve(pts),
                new PolylineCurve(pts.Select(p => p + up)),
            };
            for (var i = 0; i + 1 < pts.Count; i++)
                faces.Add(new PolylineCurve(new[] { pts[i], pts[i + 1], pts[i + 1] + up, pts[i] + up, pts[i] }));

            var breps = faces.Select(c => Brep.CreatePlanarBreps(c, tolerance)?.FirstOrDefault()).ToList();
            if (breps.Any(b => b == null))
                return null;
            return Brep.JoinBreps(breps, tolerance).FirstOrDefault(b => b.IsSolid);
        }

        /// <summary>
        /// Moves curve vertices that lie closer than the threshold to each other onto their common
        /// average, and with snapToEdges also vertices near another curve's segment onto it. Returns
        /// the fixed closed polylines with the source attributes; the moved points go to the log.
        /// </summary>
        public static List<ObjWithAtt<PolylineCurve>> FixCurves(this List<CurveObject> curves, double threshold, ref List<Point3d> log, bool snapToEdges)
        {
            log = log ?? new List<Point3d>();
            var tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? threshold / 10;
            var loops = curves.Select(c => OpenPoints(c.CurveGeometry.GetCurveAllPoints(tol), tol)).ToList();

            // Vertices closer than the threshold (through any chain) move to their group average.
            var all = loops.SelectMany((l, ci) => l.Select((p, pi) => (ci, pi, p))).ToList();
            foreach (var group in GroupPoints(all.Select(a => a.p).ToList(), threshold))
            {
                var average = Average(group.Select(i => all[i].p));
                if (group.All(i => all[i].p.DistanceTo(average) <= _zeroTolerance))
                    continue;
                foreach (var i in group)
                    loops[all[i].ci][all[i].pi] = average;
                log.Add(average);
            }

            if (snapToEdges)
            {
                for (var ci = 0; ci < loops.Count; ci++)
                {
                    var others = loops.Where((l, i) => i != ci).SelectMany((l, i) => Segments(l, curves[i < ci ? i : i + 1].CurveGeometry.IsClosed)).ToList();
                    for (var pi = 0; pi < loops[ci].Count; pi++)
                    {
                        var p = loops[ci][pi];
                        var onSegment = others.Select(s => s.ClosestPoint(p, true))
                            .Where(c => c.DistanceTo(p) > _zeroTolerance && c.DistanceTo(p) <= threshold)
                            .OrderBy(c => c.DistanceTo(p)).ToList();
                        if (!onSegment.Any())
                            continue;
                        loops[ci][pi] = onSegment[0];
                        log.Add(onSegment[0]);
                    }
                }
            }

            var result = new List<ObjWithAtt<PolylineCurve>>();
            for (var ci = 0; ci < loops.Count; ci++)
            {
                var pts = OpenPoints(loops[ci], tol);
                if (pts.Count < 2)
                    continue;
                if (curves[ci].CurveGeometry.IsClosed && pts.Count > 2)
                    pts.Add(pts[0]);
                result.Add(new ObjWithAtt<PolylineCurve>(new PolylineCurve(pts), curves[ci].Attributes.Duplicate()));
            }
            return result;
        }

        /// <summary>
        /// The outlines of the downward faces (floors) of closed objects, as plan curves with the
        /// source attributes.
        /// </summary>
        public static List<ObjWithAtt<Curve>> GetPlaneCurves(this List<RhinoObject> solids, double tolerance)
        {
            var result = new List<ObjWithAtt<Curve>>();
            foreach (var obj in solids)
            {
                var brep = Brep.TryConvertBrep(obj.Geometry);
                if (brep == null)
                    continue;
                foreach (var face in brep.Faces.Where(f => f.NormalAt(0.5, 0.5).Z < -Math.Cos(_angleTolerance)))
                {
                    foreach (var loop in face.ToPolyline(tolerance))
                        result.Add(new ObjWithAtt<Curve>(loop.ToPolylineCurve(), obj.Attributes.Duplicate()));
                }
            }
            return result;
        }

        /// <summary>
        /// Groups of curve vertices lying closer than maxTol to each other but not within minTol
        /// (almost touching points, likely drawing gaps).
        /// </summary>
        public static List<List<Point3d>> GetPointGroups(this List<Curve> curves, double maxTol, double minTol)
        {
            var pts = curves.Where(c => c != null).SelectMany(c => OpenPoints(c.GetCurveAllPoints(minTol), minTol));
            return FindPointGroups(pts, maxTol, minTol);
        }

        /// <summary>
        /// Groups of brep vertices lying closer than maxTol to each other but not within minTol.
        /// </summary>
        public static List<List<Point3d>> GetPointGroups(this List<Brep> breps, double maxTol, double minTol)
        {
            var pts = breps.Where(b => b != null).SelectMany(b => b.Faces).SelectMany(f => f.ToPolyline(minTol))
                .SelectMany(l => l.Take(l.Count - 1));
            return FindPointGroups(pts, maxTol, minTol);
        }

        private static List<List<Point3d>> FindPointGroups(IEnumerable<Point3d> points, double maxTol, double minTol)
        {
            // Points within minTol are the same vertex; what is left apart but within maxTol is a gap.
            var distinct = new List<Point3d>();
            foreach (var p in points)
            {
                if (!distinct.Any(d => d.DistanceTo(p) <= minTol))
                    distinct.Add(p);
            }
            return GroupPoints(distinct, maxTol).Where(g => g.Count > 1).Select(g => g.Select(i => distinct[i]).ToList()).ToList();
        }

        /// <summary>
        /// Indices of points grouped by chains of neighbours closer than the distance.
        /// </summary>
        private static List<List<int>> GroupPoints(List<Point3d> points, double distance)
        {
            var parent = Enumerable.Range(0, points.Count).ToArray();
            int Find(int i) => parent[i] == i ? i : parent[i] = Find(parent[i]);
            for (var i = 0; i < points.Count; i++)
                for (var j = i + 1; j < points.Count; j++)
                    if (points[i].DistanceTo(points[j]) <= distance)
                        parent[Find(j)] = Find(i);
            return Enumerable.Range(0, points.Count).GroupBy(Find).Select(g => g.ToList()).ToList();
        }

        private static List<Point3d> OpenPoints(List<Point3d> pts, double tolerance)
        {
            var result = new List<Point3d>();
            foreach (var p in pts)
            {
                if (result.Count == 0 || result[result.Count - 1].DistanceTo(p) > tolerance)
                    result.Add(p);
            }
            if (result.Count > 1 && result[0].DistanceTo(result[result.Count - 1]) <= tolerance)
                result.RemoveAt(result.Count - 1);
            return result;
        }

        private static IEnumerable<Line> Segments(List<Point3d> loop, bool closed)
        {
            for (var i = 0; i + (closed ? 0 : 1) < loop.Count; i++)
                yield return new Line(loop[i], loop[(i + 1) % loop.Count]);
        }

        private static Point3d Average(IEnumerable<Point3d> points)
        {
            var list = points.ToList();
            return new Point3d(list.Average(p => p.X), list.Average(p => p.Y), list.Average(p => p.Z));
        }
        #endregion
    }
}
