// Stand-in for RhinoCommon (the CAD host's API): the object, option and point getters, answered from the running
// script (objects by "SelAll" or id, one face by id:index, options by name, points as x,y,z). Plain replacement, see
// README.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;

namespace Rhino.Input.Custom
{
    /// <summary>
    /// Gets objects: "SelAll" picks every matching object, an id picks one, "id:index" one face of a brep where
    /// sub-objects are allowed; preselected objects count.
    /// </summary>
    public class GetObject : GetBaseClass
    {
        private readonly List<ObjRef> _picked = new List<ObjRef>();
        private readonly HashSet<Guid> _selectedHere = new HashSet<Guid>();
        private bool _preSelect = true;
        private bool _clearOnEntry = true;
        private bool _unselectOnExit = true;

        /// <summary>Kinds of objects that can be picked.</summary>
        public ObjectType GeometryFilter { get; set; } = ObjectType.AnyObject;

        /// <summary>Allow picking parts of objects ("SelAll" still picks whole objects).</summary>
        public bool SubObjectSelect { get; set; } = true;

        /// <summary>Pick whole groups.</summary>
        public bool GroupSelect { get; set; }

        /// <summary>Deselect everything before the first pick.</summary>
        public bool DeselectAllBeforePostSelect { get; set; } = true;

        /// <summary>True when the last get returned objects selected before it started.</summary>
        public bool ObjectsWerePreselected { get; private set; }

        /// <summary>Number of objects picked.</summary>
        public int ObjectCount => _picked.Count;

        /// <summary>Allows or refuses objects selected before the get.</summary>
        public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) => _preSelect = enable;

        /// <summary>Refuses objects selected before the get.</summary>
        public void DisablePreSelect() => _preSelect = false;

        /// <summary>Whether each get starts with no objects picked.</summary>
        public void EnableClearObjectsOnEntry(bool enable) => _clearOnEntry = enable;

        /// <summary>Whether the objects picked here are deselected at the end.</summary>
        public void EnableUnselectObjectsOnExit(bool enable) => _unselectOnExit = enable;

        /// <summary>Gets one object.</summary>
        public GetResult Get() => GetMultiple(1, 1);

        /// <summary>Gets objects (maximumNumber 0: no limit); Enter ends the picking.</summary>
        public GetResult GetMultiple(int minimumNumber, int maximumNumber)
        {
            if (_clearOnEntry)
            {
                _picked.Clear();
            }
            ObjectsWerePreselected = false;
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null)
            {
                return Ask(t => null);
            }
            if (_preSelect)
            {
                var pre = doc.Objects.GetSelectedObjects(false, false).Where(Accepts).ToList();
                if (pre.Count > 0)
                {
                    _picked.Clear();
                    _picked.AddRange(pre.Select(o => new ObjRef(o)));
                    ObjectsWerePreselected = true;
                    return SetResult(GetResult.Object);
                }
            }
            var single = maximumNumber == 1;
            var needed = Math.Max(1, minimumNumber);
            return Ask(token =>
            {
                if (SubObjectSelect && PickFace(doc, token))
                {
                    return single && _picked.Count > 0 ? GetResult.Object : GetResult.NoResult;
                }
                var found = CommandLine.IsWord(token, "SelAll") ? doc.Objects.Where(Accepts).ToList()
                    : Guid.TryParse(token, out var id) ? new[] { doc.Objects.FindId(id) }.Where(o => o != null && !o.IsDeleted).ToList()
                    : null;
                if (found == null)
                {
                    return null;
                }
                if (found.Count == 0)
                {
                    RhinoApp.WriteLine($"No object {token}.");
                }
                Pick(doc, found.Where(Accepts).Take(single ? 1 : int.MaxValue).ToList());
                return single && _picked.Count > 0 ? GetResult.Object : GetResult.NoResult;
            }, () => _picked.Count >= needed ? GetResult.Object : (GetResult?)null);
        }

        /// <summary>The picked objects.</summary>
        public ObjRef[] Objects() => _picked.ToArray();

        internal override void OnDispose()
        {
            var doc = RhinoDoc.ActiveDoc;
            if (_unselectOnExit && doc != null && _selectedHere.Count > 0)
            {
                doc.Objects.Select(_selectedHere, false);
            }
            _selectedHere.Clear();
        }

        private void Pick(RhinoDoc doc, List<RhinoObject> objects)
        {
            DeselectBeforeFirstPick(doc);
            var context = new PickContext();
            var picked = new List<Guid>();
            foreach (var obj in objects)
            {
                var refs = obj.Pick(context);
                if (refs == null)
                {
                    RhinoApp.WriteLine($"{obj.Id} cannot be picked.");
                    continue;
                }
                foreach (var r in refs.Where(r => _picked.All(p => p.ObjectId != r.ObjectId)))
                {
                    _picked.Add(r);
                    picked.Add(r.ObjectId);
                }
            }
            foreach (var id in picked.Where(id => doc.Objects.FindId(id)?.IsSelected(false) == 0))
            {
                _selectedHere.Add(id);
            }
            doc.Objects.Select(picked, true);
        }

        // An "id:index" answer picks that face of a brep and selects it as a sub-object; false when it is no such answer.
        private bool PickFace(RhinoDoc doc, string token)
        {
            var at = token.IndexOf(':');
            if (at < 0 || !Guid.TryParse(token.Substring(0, at), out var id) || !int.TryParse(token.Substring(at + 1), out var index))
            {
                return false;
            }
            var obj = doc.Objects.FindId(id);
            if (obj == null || !Accepts(obj) || !(obj.Geometry is Brep brep) || index < 0 || index >= brep.Faces.Count)
            {
                RhinoApp.WriteLine($"No face {token}.");
                return true;
            }
            if (_picked.Any(p => p.ObjectId == id && p.GeometryComponentIndex.Index == index))
            {
                return true;
            }
            DeselectBeforeFirstPick(doc);
            var face = new ComponentIndex(ComponentIndexType.BrepFace, index);
            _picked.Add(new ObjRef(obj, face));
            if (obj.IsSelected(true) == 0)
            {
                _selectedHere.Add(id);
            }
            obj.SelectSubObject(face, true, true, true);
            return true;
        }

        private void DeselectBeforeFirstPick(RhinoDoc doc)
        {
            if (DeselectAllBeforePostSelect && _picked.Count == 0 && doc.Objects.GetSelectedObjects(false, false).Any())
            {
                doc.Objects.UnselectAll();
            }
        }

        private bool Accepts(RhinoObject obj)
        {
            if (obj.IsDeleted || obj.IsLocked || !obj.Visible)
            {
                return false;
            }
            var filter = GeometryFilter;
            if (filter == ObjectType.None || filter == ObjectType.AnyObject)
            {
                return true;
            }
            if ((filter & ObjectType.PolysrfFilter) != 0)
            {
                filter |= ObjectType.Brep;
            }
            var type = obj.ObjectType;
            return (filter & type) != 0 || (type == ObjectType.Surface && (filter & ObjectType.Brep) != 0);
        }
    }

    /// <summary>Gets an option.</summary>
    public class GetOption : GetBaseClass
    {
        /// <summary>Gets an option (Enter: Nothing when accepted, else Cancel).</summary>
        public GetResult Get() => Ask(t => null);
    }

    /// <summary>Gets a point typed as "x,y,z" (or "x,y"); a subclass sees it through OnMouseMove and OnDynamicDraw first.</summary>
    public class GetPoint : GetBaseClass
    {
        private Point3d? _basePoint;
        private Line? _constraint;

        /// <summary>Raised to draw while the point is dragged (once, at the typed point, here).</summary>
        public event EventHandler<GetPointDrawEventArgs> DynamicDraw;

        /// <summary>Gets a point.</summary>
        public GetResult Get() => Get(false, false);

        /// <summary>Gets a point.</summary>
        public GetResult Get(bool onMouseUp, bool get2DPoint) => Ask(token =>
        {
            var parts = token.Split(',');
            var xyz = new double[3];
            if (parts.Length < 2 || parts.Length > 3 || parts.Where((p, i) => !TryParseNumber(p, out xyz[i])).Any())
            {
                return null;
            }
            var point = new Point3d(xyz[0], xyz[1], xyz[2]);
            if (_constraint.HasValue)
            {
                point = _constraint.Value.ClosestPoint(point, false);
            }
            var viewport = RhinoDoc.ActiveDoc?.Views.ActiveView.ActiveViewport;
            OnMouseMove(new GetPointMouseEventArgs(this, viewport, point));
            OnDynamicDraw(new GetPointDrawEventArgs(this, viewport, point));
            PointResult = point;
            return GetResult.Point;
        });

        /// <summary>Sets the point distances are measured from.</summary>
        public void SetBasePoint(Point3d basePoint, bool showDistanceInStatusBar) => _basePoint = basePoint;

        /// <summary>The base point, when set.</summary>
        public bool TryGetBasePoint(out Point3d basePoint)
        {
            basePoint = _basePoint ?? Point3d.Origin;
            return _basePoint.HasValue;
        }

        /// <summary>Sets the cursor (nothing is shown here).</summary>
        public void SetCursor(CursorStyle cursor)
        {
        }

        /// <summary>Adds snap points (no snapping here).</summary>
        public void AddSnapPoints(Point3d[] points)
        {
        }

        /// <summary>Removes the snap points.</summary>
        public void ClearSnapPoints()
        {
        }

        /// <summary>Keeps the point on a line (typed points are moved to the closest point of the line).</summary>
        public bool Constrain(Line line)
        {
            _constraint = line;
            return true;
        }

        /// <summary>Removes the constraints.</summary>
        public void ClearConstraints() => _constraint = null;

        /// <summary>Draws a line from the base point while dragging (nothing is drawn here).</summary>
        public void EnableDrawLineFromPoint(bool enable)
        {
        }

        /// <summary>Called when the point moves (once, at the typed point, here).</summary>
        protected virtual void OnMouseMove(GetPointMouseEventArgs e)
        {
        }

        /// <summary>Called to draw while dragging; raises DynamicDraw.</summary>
        protected virtual void OnDynamicDraw(GetPointDrawEventArgs e) => DynamicDraw?.Invoke(this, e);
    }

    /// <summary>Event data of a point getter moving.</summary>
    public class GetPointMouseEventArgs : EventArgs
    {
        internal GetPointMouseEventArgs(GetPoint source, RhinoViewport viewport, Point3d point)
        {
            Source = source;
            Viewport = viewport;
            Point = point;
        }

        /// <summary>The getter.</summary>
        public GetPoint Source { get; }

        /// <summary>The viewport.</summary>
        public RhinoViewport Viewport { get; }

        /// <summary>The point under the cursor.</summary>
        public Point3d Point { get; }
    }

    /// <summary>Event data of a point getter drawing.</summary>
    public class GetPointDrawEventArgs : DrawEventArgs
    {
        internal GetPointDrawEventArgs(GetPoint source, RhinoViewport viewport, Point3d point) : base(viewport)
        {
            Source = source;
            CurrentPoint = point;
        }

        /// <summary>The getter.</summary>
        public GetPoint Source { get; }

        /// <summary>The current point.</summary>
        public Point3d CurrentPoint { get; }
    }
}
