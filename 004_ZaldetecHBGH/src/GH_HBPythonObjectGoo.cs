using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;

namespace Zaldetec.HB.GH
{
    // deal with python object that can contains brep geometries and some HB objects
    // like SensorGrid and View.

    // Supports: SensorGrid, View and Geometry (breps)

    // <AnalyticalMesh> | <AnalyticalModel> |
    // <ModelObjModifierSet> | <ModelObjProgramType> | <ModelObjConstruction> | <ModelObjConstructionSet> | <ModelObjMaterial> | <ModelObjSchedule> |
    // <ModelObjAperture> | <ModelObjDoor> | <ModelObjRoom> | <ModelObjFace> | <ModelObjShade> |
    // <ModelObjApertureBGP> | <ModelObjDoorBGP> | <ModelObjFaceBGP> | <ModelObjRoomBGP> |
    // <ModelObjBoundary> | <ModelObjTilt>
    public class GH_HBPythonObjectGoo : GH_Goo<GeometryBase>, IGH_PreviewData
    {
        // a guard that doesn't cache anything but runtime pythonobj
        // in order not to brake python side
        private object _runtimePythonObj = null;

        // keep display mesh and brep so we don't need to convert them everytime
        private Mesh _renderMesh;
        private IEnumerable<Brep> _brepGeometries;


        private HoneybeeSchema.View _view;
        private HoneybeeSchema.SensorGrid _sensorGrid;

        // keep pythonobject type name
        public string POTypeName { get; private set; }

        private bool _hasPreviewCache;
        public override string TypeName => "Preview-able python object";
        public override string TypeDescription => "Preview-able python object";

        /// <summary>
        /// A null Value yields an empty default box.
        /// </summary>
        public BoundingBox ClippingBox
        {
            // We need to override the clipping box so has a preview.
            get => (Value?.GetBoundingBox(false)).GetValueOrDefault();
        }
        public Object RefPythonObj => _runtimePythonObj;
        public override bool IsValid => _runtimePythonObj != null;

        public GH_HBPythonObjectGoo()
        {
        }

        /// <summary>
        /// An object whose type name is empty or null leaves the goo invalid, with no python
        /// reference and no Value.
        /// </summary>
        public GH_HBPythonObjectGoo(object pythonObj, bool hidden)
        {
            var objType = Core.PythonObjectHelper.GetPythonObjectType(pythonObj);
            if (String.IsNullOrEmpty(objType)) return;

            // keep a ref of pythonobj in named party it doesn't break the python end
            POTypeName = objType;
            _runtimePythonObj = pythonObj;

            // check if the goo is hidden
            // if it's hidden then we don't need to set the preview geometry in value
            if (hidden)
            {
                // populate geometry
                var dummyPoint = new Point(Point3d.Origin);
                this.Value = dummyPoint;
            }
            else
            {
                // keep the preview objects so we just need to draw them directly
                GenPreviewCache();
            }
        }

        /// <summary>
        /// The copy keeps the python reference and a shallow geometry copy, but not the preview
        /// caches or the cache flag, so the copy rebuilds them on GenPreviewCache.
        /// </summary>
        public GH_HBPythonObjectGoo(GH_HBPythonObjectGoo other)
        {
            Value = other.Value?.DuplicateShallow();
            this._runtimePythonObj = other._runtimePythonObj;
            POTypeName = other.POTypeName;
        }

        bool IsSensorGrid => POTypeName == Core.ModelEntity.ObjectType.SensorGrid.ToString();
        bool IsAnalyticalMesh => POTypeName == Core.ModelEntity.ObjectType.AnalyticalMesh.ToString();
        bool IsView => POTypeName == Core.ModelEntity.ObjectType.View.ToString();
        bool IsBrepObject => !IsSensorGrid && !IsAnalyticalMesh && !IsView && POTypeName != Core.ModelEntity.ObjectType.Model.ToString();

        /// <summary>
        /// Runs at most once per instance, and the flag is set even when no branch matches.
        /// </summary>
        public void GenPreviewCache()
        {
            if (_hasPreviewCache) return;

            if (IsSensorGrid)
            {
                // convert python object to objects we have in C# and add them to value
                var jsonString = Core.PythonObjectHelper.GetHBJsonFromPythonobjects(_runtimePythonObj);
                var senGrid = HoneybeeSchema.SensorGrid.FromJson(jsonString);
                _sensorGrid = senGrid;
                // Value may end up null here, which suppresses all later drawing for this goo.
                Value = senGrid != null ? Core.Convert.ToRHMesh(senGrid) : null;
                _renderMesh = Value as Mesh;
            }
            else if (IsView)
            {
                var jsonString = Core.PythonObjectHelper.GetHBJsonFromPythonobjects(_runtimePythonObj);
                var view = HoneybeeSchema.View.FromJson(jsonString);
                _view = view;
                // Position is read as three indexed components (x, y, z).
                Point3d pt = new Point3d(view.Position[0], view.Position[1], view.Position[2]);
                this.Value = new Point(pt);
            }
            else if (IsBrepObject)
            {
                // process geometry
                var breps = Core.PythonObjectHelper.GetPreviewBrep(_runtimePythonObj);
                var mesh = new Mesh();
                // Minimal meshing keeps preview cost low; the meshes only feed shaded display and
                // the clipping box.
                var meshes = breps.SelectMany(e => Mesh.CreateFromBrep(e, MeshingParameters.Minimal) ?? new Mesh[0]);
                mesh.Append(meshes);

                Value = mesh;
                _renderMesh = mesh;
                _brepGeometries = breps;
            }

            // turn off the flag
            this._hasPreviewCache = true;
        }

        /// <summary>
        /// Shaded drawing needs both a shading pipeline and a cached render mesh; views never set
        /// one, so they draw wires only.
        /// </summary>
        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            if (this._runtimePythonObj == null) return;
            if (!args.Pipeline.SupportsShading) return;
            if (Value == null) return;
            if (_renderMesh != null)
                args.Pipeline.DrawMeshShaded(_renderMesh, args.Material);
        }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (this._runtimePythonObj == null) return;
            if (Value == null) return;

            if (IsBrepObject)
            {
                DrawBrepObject(args);
            }
            else if (IsSensorGrid)
            {
                DrawSensorGridObject(args);
            }
            else if (IsView)
            {
                DrawViewObject(args);
            }

        }

        private void DrawBrepObject(GH_PreviewWireArgs args)
        {
            if (this._brepGeometries == null) return;
            if (this._brepGeometries.Any() == false) return;

            // Edge curves are built once on first wire draw and reused on later redraws.
            if (_visCurves == null)
            {
                List<Curve> cs = new List<Curve>();
                foreach (var b in _brepGeometries)
                {
                    var bcs = b?.DuplicateEdgeCurves();
                    // One brep without edges aborts the whole build, so nothing is drawn and it is
                    // retried on the next redraw.
                    if (bcs == null || !bcs.Any()) return;
                    cs.AddRange(bcs);
                }
                _visCurves = cs;
            }
            foreach (var curve in _visCurves)
            {
                args.Pipeline.DrawCurve(curve, args.Color, 1);
            }
        }

        private void DrawSensorGridObject(GH_PreviewWireArgs args)
        {
            if (_sensorGrid == null) return;
            // Points and edges are built lazily on first draw.
            if (_visPoints == null || _visEdges == null) GenPreviewObjs();
            args.Pipeline.DrawPoints(_visPoints, PointStyle.RoundActivePoint, 2, args.Color);
            if (_sensorGrid?.Mesh != null)
                args.Pipeline.DrawLines(_visEdges, args.Color, 2);
        }

        private IEnumerable<Curve> _visCurves;
        private IEnumerable<Point3d> _visPoints;
        private IEnumerable<Line> _visEdges;
        private void GenPreviewObjs()
        {
            // re-generate from pythonobj,
            // this is only called when we get data from grasshopper
            // run-time python object doesn't have such thing

            _visPoints = _sensorGrid.Sensors.Select(e => Core.Convert.ToRHPoint3d(e.Pos));
            if (_sensorGrid?.Mesh != null)
            {
                // Only naked (boundary) edges are drawn, split into line segments, so interior
                // grid lines are never shown.
                _visEdges = (Value as Mesh)?.GetNakedEdges().SelectMany(e => e.GetSegments());
            }
            else
            {
                this._visEdges = new List<Line>();
            }
        }

        private void DrawViewObject(GH_PreviewWireArgs args)
        {
            if (_view == null) return;
            // sorry, the view can only be a Hirhino.Geometry.point
            var viewObj = _view;
            // Direction and up vector are drawn as arrows from the view position, with up always
            // in blue.
            if (!(Value is Point pt)) return;
            var dir = Core.Convert.ToRHVector3d(viewObj.Direction);
            var up = Core.Convert.ToRHVector3d(viewObj.UpVector);
            args.Pipeline.DrawPoint(pt.Location, PointStyle.RoundActivePoint, 2, args.Color);
            args.Pipeline.DrawDirectionArrow(pt.Location, dir, args.Color);
            args.Pipeline.DrawDirectionArrow(pt.Location, up, System.Drawing.Color.Blue);
        }

        /// <summary>
        /// Scripts receive the python object itself so the python side keeps working with its own
        /// type.
        /// </summary>
        public override object ScriptVariable()
        {
            // return the original object not honeybee at grasshopper level
            if (this._runtimePythonObj != null) return this._runtimePythonObj;
            else return base.ScriptVariable();
        }

        public override string ToString() => this._runtimePythonObj?.ToString();

        public override IGH_Goo Duplicate()
        {
            return new GH_HBPythonObjectGoo(this);
        }

        private static Mesh CreatePreviewMeshes(List<Brep> breps, MeshingParameters parameters)
        {
            Mesh mesh = new Mesh();
            if (breps == null || !breps.Any()) return mesh;
            if (parameters == null)
            {
                parameters = MeshingParameters.Default;
            }
            foreach (Brep brep3 in breps)
            {
                Mesh[] meshArray = Mesh.CreateFromBrep(brep3, parameters);
                mesh.Append(meshArray ?? new Mesh[0]);
            }
            return mesh;
        }
    }
}
