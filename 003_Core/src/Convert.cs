using Core.Data;
using Core.Objects;
using Honeybee.UI;
using HoneybeeSchema;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Face = HoneybeeSchema.Face;
using HBSurface = HoneybeeSchema.Surface;
using Mesh = Rhino.Geometry.Mesh;
using Point = Rhino.Geometry.Point;
using View = HoneybeeSchema.View;

namespace Core
{
    /// <summary>
    /// Conversions between Rhino geometry and Honeybee schema objects, and the builders that put
    /// Honeybee objects into a Rhino document as the plug-in's objects.
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// Angle (degrees from vertical) used for room faces built without an explicit one.
        /// </summary>
        private const double _maxRoofFloorAngle = 30;

        #region Rhino to Honeybee
        /// <summary>
        /// A Honeybee room from a closed brep. Faces that carry face data keep their properties;
        /// other faces get default ones. Throws InValidHBObj for an invalid room brep unless
        /// allowInvalid is set, which is used to keep an invalid room with its error.
        /// </summary>
        public static Room ToHBRoom(this Brep brep, double tolerance, bool allowInvalid = false)
        {
            if (!allowInvalid)
                brep.CheckIfRoomBrepObjectValid(tolerance);

            var faces = brep.Faces.Select(f =>
            {
                var data = EntityHelper.TryGetFaceDataCopy(f);
                if (!data.IsValid)
                    return f.ToHBFace(_maxRoofFloorAngle, tolerance);
                var face = data.HBObjectCopy;
                face.Geometry = f.ToHBFace3D(tolerance);
                return face;
            }).ToList();

            var (id, name) = NewIdentifier("Room");
            var properties = new RoomPropertiesAbridged(new RoomEnergyPropertiesAbridged(), new RoomRadiancePropertiesAbridged());
            return new Room(id, faces, properties, name);
        }

        /// <summary>
        /// A Honeybee face with default properties. The type comes from the normal's angle to the
        /// world Z axis: within maxRoofFloorAngle (degrees) of up is a roof, of down a floor, else a
        /// wall. A face lying at or below the ground (all Z within the tolerance of 0 or lower) gets
        /// a Ground boundary condition, any other face Outdoors.
        /// </summary>
        public static Face ToHBFace(this BrepFace face, double maxRoofFloorAngle, double tolerance)
        {
            var geo = face.ToHBFace3D(tolerance);
            var angle = GeometryBaseExtension.CalAngle(face.NormalAt(0.5, 0.5), Vector3d.ZAxis) * 180 / Math.PI;
            var faceType = angle < maxRoofFloorAngle ? FaceType.RoofCeiling
                : angle > 180 - maxRoofFloorAngle ? FaceType.Floor
                : FaceType.Wall;

            AnyOf<Ground, Outdoors, Adiabatic, HBSurface> bc = new Outdoors();
            if (geo.Boundary.All(p => p[2] <= tolerance))
                bc = new Ground();

            var (id, name) = NewIdentifier("Face");
            var properties = new FacePropertiesAbridged(new FaceEnergyPropertiesAbridged(), new FaceRadiancePropertiesAbridged());
            return new Face(id, geo, faceType, bc, properties, name);
        }

        /// <summary>
        /// A Honeybee aperture facing outdoors, with default properties.
        /// </summary>
        public static Aperture ToHBAperture(this BrepFace face, double tolerance)
        {
            var (id, name) = NewIdentifier("Aperture");
            var properties = new AperturePropertiesAbridged(new ApertureEnergyPropertiesAbridged(), new ApertureRadiancePropertiesAbridged());
            return new Aperture(id, face.ToHBFace3D(tolerance), new Outdoors(), properties, name);
        }

        /// <summary>
        /// A Honeybee door facing outdoors, with default properties.
        /// </summary>
        public static Door ToHBDoor(this BrepFace face, double tolerance)
        {
            var (id, name) = NewIdentifier("Door");
            var properties = new DoorPropertiesAbridged(new DoorEnergyPropertiesAbridged(), new DoorRadiancePropertiesAbridged());
            return new Door(id, face.ToHBFace3D(tolerance), new Outdoors(), properties, name);
        }

        /// <summary>
        /// A Honeybee shade with default properties.
        /// </summary>
        public static Shade ToHBShade(this BrepFace face, double tolerance)
        {
            return NewShade(face.ToHBFace3D(tolerance));
        }

        /// <summary>
        /// One Honeybee shade per mesh face; faces without area are left out.
        /// </summary>
        public static IEnumerable<Shade> ToHBShades(this Mesh mesh, double tolerance)
        {
            var shades = new List<Shade>();
            foreach (var face in mesh.Faces)
            {
                var pts = Indices(face).Select(i => (Point3d)mesh.Vertices[i]).ToList();
                if (NewellNormal(pts).Length / 2 <= tolerance * tolerance)
                    continue;
                shades.Add(NewShade(new Face3D(pts.Select(p => p.ToDecimalList()).ToList())));
            }
            return shades;
        }

        /// <summary>
        /// The face's outer loop as the boundary and its inner loops as holes. The boundary runs
        /// counter-clockwise about the face normal and the holes the other way; points closer than
        /// the tolerance are merged.
        /// </summary>
        public static Face3D ToHBFace3D(this BrepFace face, double tolerance)
        {
            var loops = face.ToPolyline(tolerance).Select(l => l.Take(l.Count - 1).ToList()).ToList();
            if (!loops.Any())
                return new Face3D(new List<List<double>>());

            var normal = face.NormalAt(0.5, 0.5);
            var boundary = loops[0].Select(p => p.ToDecimalList()).ToList();
            var holes = loops.Skip(1)
                .Select(h => (NewellNormal(h) * normal > 0 ? Enumerable.Reverse(h) : h).Select(p => p.ToDecimalList()).ToList())
                .ToList();
            return new Face3D(boundary, holes.Any() ? holes : null);
        }

        /// <summary>
        /// One Face3D per brep face, in face order.
        /// </summary>
        public static List<Face3D> ToHBFace3Ds(this Brep brep, double tolerance)
        {
            return brep.Faces.Select(f => f.ToHBFace3D(tolerance)).ToList();
        }

        /// <summary>
        /// A Honeybee mesh; with withColors the vertex colours are kept too (when every vertex has one).
        /// </summary>
        public static Mesh3D ToHBMesh3D(this Mesh mesh, bool withColors)
        {
            var vertices = mesh.Vertices.Select(v => ((Point3d)v).ToDecimalList()).ToList();
            var faces = mesh.Faces.Select(f => Indices(f).ToList()).ToList();
            var colors = withColors && mesh.VertexColors.Count == mesh.Vertices.Count && mesh.VertexColors.Count > 0
                ? mesh.VertexColors.Select(c => new List<int> { c.R, c.G, c.B }).ToList()
                : null;
            return new Mesh3D(vertices, faces, colors);
        }

        /// <summary>
        /// A sensor grid with one sensor at each mesh face centre, looking along the face normal.
        /// </summary>
        public static SensorGrid ToHBSensorGrid(this Mesh mesh)
        {
            var sensors = Enumerable.Range(0, mesh.Faces.Count)
                .Select(i => new Sensor(mesh.Faces.GetFaceCenter(i).ToDecimalList(), FaceNormal(mesh, mesh.Faces[i]).ToDecimalList()))
                .ToList();
            var (id, name) = NewIdentifier("SensorGrid");
            return new SensorGrid(id, sensors, name, mesh: mesh.ToHBMesh3D(false));
        }

        /// <summary>
        /// A Radiance view from the viewport's camera; perspective unless a type is given.
        /// </summary>
        public static View ToHBView(this RhinoViewport viewport, ViewType? viewType = null)
        {
            var (id, name) = NewIdentifier("View");
            return new View(id, viewport.CameraLocation.ToDecimalList(), viewport.CameraDirection.ToDecimalList(),
                viewport.CameraUp.ToDecimalList(), name, viewType: viewType ?? ViewType.v);
        }

        /// <summary>
        /// [x, y, z] of a point.
        /// </summary>
        public static List<double> ToDecimalList(this Point3d point)
        {
            return new List<double> { point.X, point.Y, point.Z };
        }

        /// <summary>
        /// [x, y, z] of a vector.
        /// </summary>
        public static List<double> ToDecimalList(this Vector3d vector)
        {
            return new List<double> { vector.X, vector.Y, vector.Z };
        }

        /// <summary>
        /// A grid of square cells of gridSize over each face, moved by offset along the face normal.
        /// Only whole cells inside the face are kept (as quads).
        /// </summary>
        public static Mesh ToGridMesh(this Brep brep, double gridSize, double offset, double tolerance)
        {
            if (gridSize <= tolerance)
                throw new ArgumentException($"Grid size {gridSize} must be larger than the tolerance {tolerance}.");

            var result = new Mesh();
            foreach (var face in brep.Faces)
            {
                if (!face.TryGetPlane(out var plane, tolerance))
                    continue;
                var host = face.DuplicateFace(false);
                var uv = face.ToPolyline(tolerance).SelectMany(l => l)
                    .Select(p => { plane.ClosestParameter(p, out var u, out var v); return (u, v); }).ToList();
                double u0 = uv.Min(a => a.u), u1 = uv.Max(a => a.u), v0 = uv.Min(a => a.v), v1 = uv.Max(a => a.v);
                var nu = (int)Math.Floor((u1 - u0 + tolerance) / gridSize);
                var nv = (int)Math.Floor((v1 - v0 + tolerance) / gridSize);
                // The grid is centred in the face's extents.
                var su = u0 + (u1 - u0 - nu * gridSize) / 2;
                var sv = v0 + (v1 - v0 - nv * gridSize) / 2;
                var move = plane.ZAxis * offset;

                bool Inside(double u, double v)
                {
                    var p = plane.PointAt(su + u * gridSize, sv + v * gridSize);
                    return host.ClosestPoint(p).DistanceTo(p) <= tolerance;
                }

                var index = new Dictionary<(int, int), int>();
                int Vertex(int i, int j)
                {
                    if (!index.TryGetValue((i, j), out var k))
                    {
                        k = result.Vertices.Add(plane.PointAt(su + i * gridSize, sv + j * gridSize) + move);
                        index[(i, j)] = k;
                    }
                    return k;
                }

                for (var i = 0; i < nu; i++)
                    for (var j = 0; j < nv; j++)
                    {
                        if (Inside(i, j) && Inside(i + 1, j) && Inside(i + 1, j + 1) && Inside(i, j + 1) && Inside(i + 0.5, j + 0.5))
                            result.Faces.AddFace(Vertex(i, j), Vertex(i + 1, j), Vertex(i + 1, j + 1), Vertex(i, j + 1));
                    }
            }
            return result;
        }
        #endregion

        #region Honeybee to Rhino geometry
        /// <summary>
        /// A single planar face brep from a Face3D (holes included).
        /// </summary>
        public static Brep ToRHBrep(this Face3D geometry, double tolerance)
        {
            return ToRHBrep(geometry, tolerance, null);
        }

        /// <summary>
        /// The shade's geometry as a single planar face brep.
        /// </summary>
        public static Brep ToRHBrep(this Shade shade, double tolerance)
        {
            return ToRHBrep(shade.Geometry, tolerance, shade);
        }

        /// <summary>
        /// A Rhino mesh from a Honeybee mesh, with vertex colours when there is one per vertex.
        /// </summary>
        public static Mesh ToRHMesh(this Mesh3D mesh)
        {
            var result = new Mesh();
            foreach (var v in mesh.Vertices ?? new List<List<double>>())
                result.Vertices.Add(v[0], v[1], v[2]);
            foreach (var f in mesh.Faces ?? new List<List<int>>())
            {
                if (f.Count == 3)
                    result.Faces.AddFace(f[0], f[1], f[2]);
                else if (f.Count == 4)
                    result.Faces.AddFace(f[0], f[1], f[2], f[3]);
            }
            if (mesh.Colors != null && mesh.Colors.Count == result.Vertices.Count)
            {
                foreach (var c in mesh.Colors)
                    result.VertexColors.Add(System.Drawing.Color.FromArgb(c[0], c[1], c[2]));
            }
            return result;
        }

        /// <summary>
        /// The sensor grid's mesh, or null when the grid has none.
        /// </summary>
        public static Mesh ToRHMesh(this SensorGrid grid)
        {
            return grid.Mesh?.ToRHMesh();
        }

        /// <summary>
        /// A point from [x, y, z].
        /// </summary>
        public static Point3d ToRHPoint3d(this List<double> values)
        {
            return new Point3d(values[0], values[1], values[2]);
        }

        /// <summary>
        /// A vector from [x, y, z].
        /// </summary>
        public static Vector3d ToRHVector3d(this List<double> values)
        {
            return new Vector3d(values[0], values[1], values[2]);
        }
        #endregion

        #region Honeybee to Rhino document
        /// <summary>
        /// Adds a room to the document as a RoomObject, with its apertures, doors and shades as
        /// child objects linked to it. Throws InValidHBObj when the faces do not make a valid room.
        /// </summary>
        public static RoomObject ToRHRoom(this Room hbObj, RhinoDoc doc)
        {
            var tol = doc.ModelAbsoluteTolerance;
            var faces = hbObj.Faces ?? new List<Face>();
            var brep = Brep.MergeBreps(faces.Select(f => ToRHBrep(f.Geometry, tol, f)), tol);
            if (brep == null)
                throw new InValidHBObj(new Point(Point3d.Origin), "Invalid Room", $"{FullName(hbObj)}: the room has no faces.");
            if (!brep.CheckIfRoomBrepObjectValid(tol, out var err))
            {
                err.ErrorDescription = $"{FullName(hbObj)}: {err.ErrorDescription}";
                throw err;
            }

            var id = Guid.NewGuid();
            var roomRef = new ObjRef(id);
            var whenHostAdded = new List<Action>();
            for (var i = 0; i < faces.Count; i++)
                FaceData.SetData(brep.Faces[i], BuildFaceData(faces[i], roomRef, roomRef, doc, whenHostAdded));

            var indoor = BuildShades(hbObj.IndoorShades, roomRef, doc);
            var outdoor = BuildShades(hbObj.OutdoorShades, roomRef, doc);
            var copy = hbObj.DuplicateRoom();
            copy.IndoorShades = null;
            copy.OutdoorShades = null;

            var room = new RoomObject(brep, copy) { Id = id };
            room.AddShades(indoor, true);
            room.AddShades(outdoor, false);
            SetLayer(room, hbObj, doc);

            doc.Objects.AddRhinoObject(room);
            indoor.Concat(outdoor).ToList().ForEach(s => doc.Objects.AddRhinoObject(s));
            whenHostAdded.ForEach(a => a());
            return room;
        }

        /// <summary>
        /// Adds an orphaned face to the document with its child objects.
        /// </summary>
        public static OrphanedFaceObject ToRHOrphanedFace(this Face hbObj, RhinoDoc doc)
        {
            var brep = ToRHBrep(hbObj.Geometry, doc.ModelAbsoluteTolerance, hbObj);
            var id = Guid.NewGuid();
            var whenHostAdded = new List<Action>();
            var data = BuildFaceData(hbObj, null, new ObjRef(id), doc, whenHostAdded);

            var face = new OrphanedFaceObject(brep, data) { Id = id };
            SetLayer(face, hbObj, doc);
            doc.Objects.AddRhinoObject(face);
            whenHostAdded.ForEach(a => a());
            return face;
        }

        /// <summary>
        /// Adds an orphaned aperture to the document with its shades.
        /// </summary>
        public static ApertureObject ToRHOrphanedAperture(this Aperture hbObj, RhinoDoc doc)
        {
            var whenAdded = new List<Action>();
            var aperture = BuildAperture(hbObj, null, doc, whenAdded);
            whenAdded.ForEach(a => a());
            return aperture;
        }

        /// <summary>
        /// Adds an orphaned door to the document with its shades.
        /// </summary>
        public static DoorObject ToRHOrphanedDoor(this Door hbObj, RhinoDoc doc)
        {
            var whenAdded = new List<Action>();
            var door = BuildDoor(hbObj, null, doc, whenAdded);
            whenAdded.ForEach(a => a());
            return door;
        }

        /// <summary>
        /// Adds an orphaned shade to the document.
        /// </summary>
        public static ShadeObject ToRHOrphanedShade(this Shade hbObj, RhinoDoc doc)
        {
            var shade = BuildShades(new List<Shade> { hbObj }, null, doc)[0];
            doc.Objects.AddRhinoObject(shade);
            return shade;
        }

        /// <summary>
        /// Adds a sensor grid to the document on its mesh. Throws InValidHBObj for a grid without a
        /// valid mesh.
        /// </summary>
        public static SensorGridObject ToRHSensorGrid(this SensorGrid hbObj, RhinoDoc doc)
        {
            var mesh = hbObj.ToRHMesh();
            if (mesh == null || !mesh.IsValid)
            {
                var at = hbObj.Sensors?.FirstOrDefault()?.Pos?.ToRHPoint3d() ?? Point3d.Origin;
                throw new InValidHBObj(new Point(at), "Invalid SensorGrid", $"{FullName(hbObj)}: the sensor grid has no valid mesh.");
            }

            var grid = new SensorGridObject(mesh, new SensorGridData(hbObj));
            SetLayer(grid, hbObj, doc);
            doc.Objects.AddRhinoObject(grid);
            return grid;
        }

        /// <summary>
        /// Adds a Radiance view to the document at its position.
        /// </summary>
        public static ViewObject ToRHView(this View hbObj, RhinoDoc doc)
        {
            var view = new ViewObject(new ViewData(hbObj));
            SetLayer(view, hbObj, doc);
            doc.Objects.AddRhinoObject(view);
            return view;
        }
        #endregion

        #region Colours
        /// <summary>
        /// An Eto colour as a System.Drawing colour.
        /// </summary>
        public static System.Drawing.Color ToColor(this Eto.Drawing.Color color)
        {
            return System.Drawing.Color.FromArgb(color.ToArgb());
        }

        /// <summary>
        /// Colours a mesh by its values through the legend (one built over the values' range when
        /// none is given). Values may be one per face (each face then gets its own vertices) or one
        /// per vertex.
        /// </summary>
        public static AnalyticalMesh ColorMeshWithValue(Mesh mesh, IList<double> values, LegendParameter legendParameter)
        {
            if (values == null || values.Count == 0)
                throw new ArgumentException("No values to colour the mesh with.");
            var legend = legendParameter ?? new LegendParameter(values.Min(), values.Max());
            System.Drawing.Color ColorOf(double v) => legend.CalColor(v).ToColor();

            var result = new Mesh();
            if (values.Count == mesh.Faces.Count)
            {
                for (var i = 0; i < mesh.Faces.Count; i++)
                {
                    var idx = Indices(mesh.Faces[i]).Select(k => result.Vertices.Add(mesh.Vertices[k])).ToArray();
                    idx.ToList().ForEach(_ => result.VertexColors.Add(ColorOf(values[i])));
                    if (idx.Length == 4)
                        result.Faces.AddFace(idx[0], idx[1], idx[2], idx[3]);
                    else
                        result.Faces.AddFace(idx[0], idx[1], idx[2]);
                }
            }
            else if (values.Count == mesh.Vertices.Count)
            {
                for (var i = 0; i < mesh.Vertices.Count; i++)
                {
                    result.Vertices.Add(mesh.Vertices[i]);
                    result.VertexColors.Add(ColorOf(values[i]));
                }
                foreach (var f in mesh.Faces)
                    result.Faces.AddFace(f);
            }
            else
            {
                throw new ArgumentException($"{values.Count} values match neither the {mesh.Faces.Count} faces nor the {mesh.Vertices.Count} vertices of the mesh.");
            }
            return new AnalyticalMesh(result, values, legend);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Builds a face's data, and its apertures, doors and shades as objects hosted by childHost.
        /// The children go to the document through whenHostAdded, once their host is there.
        /// </summary>
        private static FaceData BuildFaceData(Face hbObj, ObjRef faceHost, ObjRef childHost, RhinoDoc doc, List<Action> whenHostAdded)
        {
            var apertures = (hbObj.Apertures ?? new List<Aperture>()).Select(a => BuildAperture(a, childHost, doc, whenHostAdded)).ToList();
            var doors = (hbObj.Doors ?? new List<Door>()).Select(d => BuildDoor(d, childHost, doc, whenHostAdded)).ToList();
            var indoor = BuildShades(hbObj.IndoorShades, childHost, doc);
            var outdoor = BuildShades(hbObj.OutdoorShades, childHost, doc);

            var copy = hbObj.DuplicateFace();
            copy.Apertures = null;
            copy.Doors = null;
            copy.IndoorShades = null;
            copy.OutdoorShades = null;
            var data = new FaceData(copy);
            if (faceHost != null)
                data.SetDirectHost(faceHost);
            data.AddApertures(apertures);
            data.AddDoors(doors);
            data.AddShades(indoor, true);
            data.AddShades(outdoor, false);

            whenHostAdded.Add(() => indoor.Concat(outdoor).ToList().ForEach(s => doc.Objects.AddRhinoObject(s)));
            return data;
        }

        /// <summary>
        /// An aperture object with a new id, hosted by host (null for an orphaned one). It and its
        /// shades are linked and added to the document by the action put in whenHostAdded.
        /// </summary>
        private static ApertureObject BuildAperture(Aperture hbObj, ObjRef host, RhinoDoc doc, List<Action> whenHostAdded)
        {
            var brep = ToRHBrep(hbObj.Geometry, doc.ModelAbsoluteTolerance, hbObj);
            var indoor = BuildShades(hbObj.IndoorShades, null, doc);
            var outdoor = BuildShades(hbObj.OutdoorShades, null, doc);
            var copy = hbObj.DuplicateAperture();
            copy.IndoorShades = null;
            copy.OutdoorShades = null;

            var aperture = new ApertureObject(brep, copy) { Id = Guid.NewGuid() };
            if (host != null)
                aperture.Data.SetDirectHost(host);
            SetLayer(aperture, hbObj, doc);
            whenHostAdded.Add(() =>
            {
                aperture.AddShades(indoor, true);
                aperture.AddShades(outdoor, false);
                doc.Objects.AddRhinoObject(aperture);
                indoor.Concat(outdoor).ToList().ForEach(s => doc.Objects.AddRhinoObject(s));
            });
            return aperture;
        }

        /// <summary>
        /// A door object built like BuildAperture.
        /// </summary>
        private static DoorObject BuildDoor(Door hbObj, ObjRef host, RhinoDoc doc, List<Action> whenHostAdded)
        {
            var brep = ToRHBrep(hbObj.Geometry, doc.ModelAbsoluteTolerance, hbObj);
            var indoor = BuildShades(hbObj.IndoorShades, null, doc);
            var outdoor = BuildShades(hbObj.OutdoorShades, null, doc);
            var copy = hbObj.DuplicateDoor();
            copy.IndoorShades = null;
            copy.OutdoorShades = null;

            var door = new DoorObject(brep, copy) { Id = Guid.NewGuid() };
            if (host != null)
                door.Data.SetDirectHost(host);
            SetLayer(door, hbObj, doc);
            whenHostAdded.Add(() =>
            {
                door.AddShades(indoor, true);
                door.AddShades(outdoor, false);
                doc.Objects.AddRhinoObject(door);
                indoor.Concat(outdoor).ToList().ForEach(s => doc.Objects.AddRhinoObject(s));
            });
            return door;
        }

        /// <summary>
        /// Shade objects with new ids, hosted by host when given; not yet in the document.
        /// </summary>
        private static List<ShadeObject> BuildShades(List<Shade> shades, ObjRef host, RhinoDoc doc)
        {
            return (shades ?? new List<Shade>()).Select(s =>
            {
                var shade = new ShadeObject(ToRHBrep(s.Geometry, doc.ModelAbsoluteTolerance, s), s) { Id = Guid.NewGuid() };
                if (host != null)
                    shade.Data.SetDirectHost(host);
                SetLayer(shade, s, doc);
                return shade;
            }).ToList();
        }

        /// <summary>
        /// Puts the object on the layer named in the Honeybee object's user data, if any.
        /// </summary>
        private static void SetLayer(RhinoObject obj, IDdBaseModel hbObj, RhinoDoc doc)
        {
            var layerName = hbObj.TryGetLayerFromUserData();
            if (string.IsNullOrEmpty(layerName))
                return;
            var attributes = obj.Attributes.Duplicate();
            attributes.LayerIndex = Utility.CreateLayer(doc, layerName).Index;
            obj.Attributes = attributes;
        }

        /// <summary>
        /// A planar face brep from a Face3D; InValidHBObj naming the owner when none can be made.
        /// </summary>
        private static Brep ToRHBrep(Face3D geometry, double tolerance, IIDdBase owner)
        {
            var boundary = geometry?.Boundary?.Select(p => p.ToRHPoint3d()).ToList() ?? new List<Point3d>();
            var loops = new[] { boundary }.Concat(geometry?.Holes?.Select(h => h.Select(p => p.ToRHPoint3d()).ToList()) ?? Enumerable.Empty<List<Point3d>>());
            var curves = loops.Where(l => l.Count >= 3).Select(l => (Curve)new PolylineCurve(l.Concat(l.Take(1)))).ToList();
            var brep = boundary.Count >= 3 ? Brep.CreatePlanarBreps(curves, tolerance)?.FirstOrDefault() : null;
            if (brep == null)
            {
                var at = boundary.Any() ? boundary[0] : Point3d.Origin;
                throw new InValidHBObj(new Point(at), "Invalid geometry", $"{FullName(owner)}: failed to create a planar face from the geometry.");
            }
            return brep;
        }

        private static Shade NewShade(Face3D geometry)
        {
            var (id, name) = NewIdentifier("Shade");
            var properties = new ShadePropertiesAbridged(new ShadeEnergyPropertiesAbridged(), new ShadeRadiancePropertiesAbridged());
            return new Shade(id, geometry, properties, name);
        }

        /// <summary>
        /// A new identifier and display name in the style of RenewHBObjID: "Face_guid", "Face 1a2b3".
        /// </summary>
        private static (string Identifier, string DisplayName) NewIdentifier(string prefix)
        {
            var guid = Guid.NewGuid().ToString();
            return ($"{prefix}_{guid}", $"{prefix} {guid.Substring(0, 5)}");
        }

        private static string FullName(IIDdBase obj)
        {
            return obj == null ? "Geometry" : $"{obj.GetType().Name} {obj.DisplayName}[{obj.Identifier}]";
        }

        private static IEnumerable<int> Indices(MeshFace face)
        {
            return face.IsQuad ? new[] { face.A, face.B, face.C, face.D } : new[] { face.A, face.B, face.C };
        }

        private static Vector3d FaceNormal(Mesh mesh, MeshFace face)
        {
            var normal = NewellNormal(Indices(face).Select(i => (Point3d)mesh.Vertices[i]).ToList());
            normal.Unitize();
            return normal;
        }

        /// <summary>
        /// Newell normal of a polygon: points along the side it turns counter-clockwise about, its
        /// length twice the area.
        /// </summary>
        private static Vector3d NewellNormal(IList<Point3d> pts)
        {
            var n = new Vector3d(0, 0, 0);
            for (var i = 0; i < pts.Count; i++)
            {
                Point3d a = pts[i], b = pts[(i + 1) % pts.Count];
                n += new Vector3d((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
            }
            return n;
        }
        #endregion
    }
}
