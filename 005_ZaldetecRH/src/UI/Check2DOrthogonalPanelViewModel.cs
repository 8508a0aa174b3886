/*
 * Finds the straight segments of curves that are not aligned with a plane's axes within an angle
 * tolerance given in degrees, lists them in a bound grid, draws them through a display conduit,
 * zooms to them and straightens a chosen one. Update stores the document serial number, plane,
 * tolerance and curves, then CheckOrthogonal splits the curves into segments and keeps those that
 * fail the test; the results fill LineCollection, TotalCount and the conduit. Once HookRhinoEvents
 * has run, command ends, layer changes and object replacements call Recheck or
 * RecheckForReplacement, which run Update again on the stored curves. FixOrtho replaces the parent
 * curve with a polyline, and that replacement raises the replace event that refreshes the list.
 * The static Instance, Clear and event handlers all act on the last constructed view model.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;

using Eto;
using Eto.Forms;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.UI;

using Core;
using RHCommands = Zaldetec.RH.RhinoCommands;

#endregion

namespace Zaldetec.RH.UI
{
    internal class Check2DOrthogonalPanelViewModel : ViewModel
    {
        private Plane _plane;
        private string _planeName;
        private double _atol;

        /// <summary>
        /// Draws the found segments and their points in the viewport; Update fills and enables it,
        /// Clear empties and disables it.
        /// </summary>
        private DisplayNonPrhogonals _displayConduit = new DisplayNonPrhogonals();
        /// <summary>
        /// Curves from the last Update; Recheck and RecheckForReplacement rebuild the result list
        /// from these.
        /// </summary>
        private List<CurveObject> _sourceCurves = new List<CurveObject>();
        /// <summary>
        /// Kept as a string for the label binding; Clear resets it to "0".
        /// </summary>
        private string _total = "0";
        private ExtendedObservableCollection<NonOrthoLine> _lineCollection= new ExtendedObservableCollection<NonOrthoLine>();

        /// <summary>
        /// Set by the constructor, so it holds the last constructed view model; the static Clear
        /// and the static event handlers act on it, not on the instance that subscribed.
        /// </summary>
        public static Check2DOrthogonalPanelViewModel Instance;
        /// <summary>
        /// Static, so the Rhino handlers are subscribed once no matter how many view models exist.
        /// </summary>
        private static bool _events_hooked = false;

        /// <summary>
        /// Identifies the document (via its RuntimeSerialNumber) that this Vm instance was created for 
        /// and corresponds to. To get a RhinoDoc from this property, use the <see cref="Document"/> property.
        /// </summary>
        public uint DocumentRuntimeSerialNumber { get; private set; }

        /// <summary>
        /// Gets the document that this vm instance corresponds to.
        /// </summary>
        public RhinoDoc Document { get => RhinoDoc.FromRuntimeSerialNumber(DocumentRuntimeSerialNumber); }

        internal Plane Plane
        {
            get => _plane;
            set
            {
                // Assigning an equal plane returns here, so it does not run the check again.
                if (_plane == value) return;
                SetProperty(value, ref _plane);
                // Only an exact match with world XY is named "WorldXY"; any other plane, even a
                // shifted copy of it, is "Custom".
                PlaneName = value == Plane.WorldXY ? "WorldXY" : "Custom";
                Recheck();
            }
        }
        internal string PlaneName
        {
            get => _planeName;
            set => SetProperty(value, ref _planeName);
        }

        internal double ATol
        {
            get => _atol;
            set
            {
                // The tolerance is in degrees (CheckOrthogonal converts it); an equal value skips
                // Recheck.
                if (_atol == value) return;
                SetProperty(value, ref _atol);
                Recheck();
            }
        }

        internal string TotalCount
        {
            get => _total; 
            set => SetProperty(value, ref _total);
        }

        internal ExtendedObservableCollection<NonOrthoLine> LineCollection
        {
            get => _lineCollection;
            set => SetProperty(value, ref _lineCollection);
        }

        public Check2DOrthogonalPanelViewModel()
        {
            Instance = this;
        }

        /// <summary>
        /// A command to Execute Rhino Command
        /// </summary>
        internal RelayCommand SetPlaneCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    this.Plane = RHCommands.PO_Check2DOrtho.GetPlaneFromX();
                });
            }
        }

        /// <summary>
        /// A command to close current window
        /// </summary>
        internal RelayCommand CheckObjCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Dialog_Check2DOrthogonal.Instance?.Close(); // close the current window too to avoid broken link with a dialog box during return of objects
                    // get non orthogonal lines
                    RHCommands.PO_Check2DOrtho.GetCheck(RhinoDoc.ActiveDoc, this.Plane, this.ATol);
                });
            }
        }

        internal RelayCommand<NonOrthoLine> ZoomToSelectCommand
        {
            get
            {
                return new RelayCommand<NonOrthoLine>((NonOrthoLine selectedGp) =>
                {
                    // The highlight is cleared first so that a null selection, such as a
                    // deselected grid row, leaves no line highlighted.
                    _displayConduit.SelectedLine = Line.Unset;
                    if (selectedGp == null) return;
                    this._displayConduit.SelectedLine = selectedGp.Line;
                    BoundingBox bc = selectedGp.BoundingBox;
                    ZoomToBC(bc);
                });
            }
        }

        internal RelayCommand ZoomToAllCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Combines the points of every listed segment; the view moves only if the
                    // resulting box is valid.
                    var points = _lineCollection.SelectMany(c => c.Points);
                    BoundingBox bc = new BoundingBox(points);
                    ZoomToBC(bc);
                }); ;
            }
        }

        internal RelayCommand<NonOrthoLine> AlignYSelectedCommand
        {
            get
            {
                return new RelayCommand<NonOrthoLine>((NonOrthoLine selectedGp) =>
                {
                    this.FixOrtho(selectedGp, true);
                });
            }
        }

        internal RelayCommand<NonOrthoLine> AlignXSelectedCommand
        {
            get
            {
                return new RelayCommand<NonOrthoLine>((NonOrthoLine selectedGp) =>
                {
                    this.FixOrtho(selectedGp, false);
                });
            }
        }

        internal RelayCommand<NonOrthoLine> AutoFixSelectedCommand
        {
            get
            {
                return new RelayCommand<NonOrthoLine>((NonOrthoLine selectedGp) =>
                {
                    this.FixOrtho(selectedGp, null);
                });
            }
        }

        private void ZoomToBC(BoundingBox bc)
        {
            double diag = bc.Diagonal.Length;
            // Grows the box by a quarter of its diagonal on every side as a margin; a diagonal of
            // 8 grows each side by 2.
            bc.Inflate(diag / 4);
            if (bc.IsValid)
            {
                var vp = Document.Views.ActiveView.ActiveViewport;
                vp.ZoomBoundingBox(bc);
                // zooming once handle caveats with setting clipping dinstance
                vp.SetCameraTarget(bc.Center, true);
            }
        }
        /// <summary>
        /// Resets whatever Instance holds: source curves, grid, conduit and count, then redraws so
        /// the drawn lines disappear.
        /// </summary>
        public static void Clear()
        {
            // clear objects and conduit if any
            if (Instance == null) return;
            Instance._sourceCurves.Clear();
            Instance.LineCollection.Clear();
            Instance._displayConduit.Clear();
            Instance._displayConduit.Enabled = false;
            Instance.TotalCount = "0";
            Instance.Document.Views.Redraw();
        }        
        private void Recheck()
        {
            if (_sourceCurves == null || !_sourceCurves.Any()) return;
            // A copy is needed because Update calls Clear, which empties _sourceCurves in place;
            // passing the stored list itself would leave nothing to check.
            var curves = this._sourceCurves.ToList();
            Update(this.DocumentRuntimeSerialNumber, _plane, _atol, curves);
            Document.Views.Redraw();
        }        
        private void RecheckForReplacement(CurveObject newCurve)
        {
            if (newCurve == null) return;
            if (_sourceCurves == null || !_sourceCurves.Any()) return;
            // remove old group and replace it with new one
            var ogs = _sourceCurves.Where(c => c.Id != newCurve.Id).ToList();
            if (ogs.Count == _sourceCurves.Count) return;
            // The new curve is appended at the end, so the order of the source curves changes
            // after a replacement.
            ogs.Add(newCurve);
            Update(this.DocumentRuntimeSerialNumber, _plane, _atol, ogs);
            Document.Views.Redraw();
        }
        public void Update(uint documentRuntimeSerialNumber, Plane plane, double aTol, List<CurveObject> geos)
        {
            this.DocumentRuntimeSerialNumber = documentRuntimeSerialNumber;

            // Clear runs before the setters: when this is Instance, _sourceCurves is then empty,
            // so the setters' Recheck returns at once instead of re-entering Update; the curves
            // are assigned only afterwards.
            Clear();
            ATol = aTol;
            Plane = plane;
            _sourceCurves = geos;
            if (_sourceCurves != null && _sourceCurves.Any())
            {
                // Uses the Plane property just set and the tolerance in degrees.
                List<NonOrthoLine> lines = CheckOrthogonal(this.Document,_sourceCurves, Plane, _atol);
                TotalCount = lines.Count.ToString();
                // add to the grid
                LineCollection.AddRange(lines);

                if (_displayConduit != null)
                {
                    _displayConduit.Lines = lines.Select(c => c.Line).ToList();
                    _displayConduit.Points = lines.SelectMany(c => c.Points).ToList();
                    _displayConduit.Enabled = true;
                }

            }
        }
        private static List<NonOrthoLine> CheckOrthogonal(RhinoDoc doc, List<CurveObject> geos, Plane plane, double atol)
        {
            // The model's absolute tolerance is passed to the segment split.
            double tol = doc.ModelAbsoluteTolerance;
            var lines = geos.Select(id =>
            {
                var g = id.CurveGeometry;
                var segs = g?.GetCurveAllSegments(tol);
                // Each segment is paired with the Id of its parent object so that FixOrtho can
                // later find and replace that object.
                var entries = segs?.Select(line => new { Id = id.Id, line = line });
                return entries;
            }).Where(c => c != null).SelectMany(c => c).ToList();

            if (lines == null || !lines.Any()) return new List<NonOrthoLine>();

            // Degrees to radians: 5 becomes 5/180·π ≈ 0.0873.
            var aRad = atol/180*Math.PI;
            var nonorthos = lines.Where(c => !c.line.IsOrthogonal(plane, aRad)).
                Select(c => new NonOrthoLine(c.Id, c.line, plane));

            return nonorthos.ToList();
        }
#region Events
        /// <summary>
        /// Both EndOpenDocument and NewDocument close the dialog, and every other handler reaches
        /// the view model through Instance.
        /// </summary>
        internal void HookRhinoEvents()
        {
            if (!_events_hooked)
            {
                UnhookRhinoEvents();
                Rhino.Commands.Command.EndCommand += Command_EndCommand;
                RhinoDoc.ReplaceRhinoObject += RhinoDoc_ReplaceRhinoObject;
                RhinoDoc.LayerTableEvent += RhinoDoc_LayerTableEvent;
                RhinoDoc.EndOpenDocument += RhinoDoc_CloseDocument;
                RhinoDoc.NewDocument += RhinoDoc_CloseDocument;
                _events_hooked = true;
            }
        }

        internal void UnhookRhinoEvents()
        {
            if (_events_hooked)
            {
                Rhino.Commands.Command.EndCommand -= Command_EndCommand;
                RhinoDoc.ReplaceRhinoObject -= RhinoDoc_ReplaceRhinoObject;
                RhinoDoc.LayerTableEvent -= RhinoDoc_LayerTableEvent;
                RhinoDoc.EndOpenDocument -= RhinoDoc_CloseDocument;
                RhinoDoc.NewDocument -= RhinoDoc_CloseDocument;
                _events_hooked = false;
            }
        }

        private void RhinoDoc_CloseDocument(object sender, DocumentEventArgs e)
        {
            // this will trigger close event for the panel
            Dialog_Check2DOrthogonal.Instance?.Close();
        }

        private void RhinoDoc_ReplaceRhinoObject(object sender, RhinoReplaceObjectEventArgs e)
        {
            // Copies the old id onto the new object so that RecheckForReplacement can match it by
            // Id; a replacement that is not a curve object becomes null and is ignored.
            e.NewRhinoObject.Id = e.ObjectId;
            Instance.RecheckForReplacement(e.NewRhinoObject as CurveObject);
        }

        /// <summary>
        /// Any change to the layer table reruns the check on the stored curves.
        /// </summary>
        private static void RhinoDoc_LayerTableEvent(object sender, LayerTableEventArgs e)
        {
            Instance.Recheck();
        }

        /// <summary>
        /// Runs after each command ends, so the list reflects the document as the command left it.
        /// </summary>
        private static void Command_EndCommand(object sender, CommandEventArgs e)
        {
            Instance.Recheck();
        }

        /// <summary>
        /// Straightens one segment in the plane's own axes: with alignY true both endpoints get the
        /// same X (the segment runs parallel to the plane's Y axis), with false they get the same
        /// Y, and with null the axis is chosen from the segment's larger extent.
        /// </summary>
        internal void FixOrtho(NonOrthoLine selectedGp, bool? alignY)
        {
            if (selectedGp == null)
            {
                Rhino.UI.Dialogs.ShowMessage("Nothing is selected!", "Pollination");
                return;
            }

            try
            {
                // start undo
                uint recordNumber = Document.BeginUndoRecord("Fix ortho");

                double tol = Document.ModelAbsoluteTolerance;
                // The parent curve is read as its vertex list at model tolerance, so the old
                // endpoints can be found among its points.
                CurveObject parentObject = new ObjRef(selectedGp.ParentID).Object() as CurveObject;
                List<Point3d> points = parentObject.CurveGeometry.GetCurveAllPoints(tol);

                Line line = selectedGp.Line;
                Point3d start = line.PointAt(0);
                Point3d end = line.PointAt(1);
                Plane plane = selectedGp.Plane;
                Plane world = Plane.WorldXY;

                Transform toLocal = Transform.ChangeBasis(world, plane);
                Transform toWorld = Transform.ChangeBasis(plane, world);

                // make plane local
                Vector3d planeOrgVec = new Vector3d(plane.Origin);
                // The plane origin is removed before the change of basis and added back after the
                // reverse one, so the averaging happens in coordinates along the plane's axes.
                Point3d ptA = start - planeOrgVec;
                ptA.Transform(toLocal);
                Point3d ptB = end - planeOrgVec;
                ptB.Transform(toLocal);

                double deltaX = Math.Abs(ptA.X - ptB.X);
                double deltaY = Math.Abs(ptA.Y - ptB.Y);
                // The axis is chosen from the segment's extents: from (0,0) to (0.2,5), deltaX 0.2
                // < deltaY 5, so both X values are set to their average.
                bool tmpAlignY = deltaX < deltaY;
                tmpAlignY = alignY ?? tmpAlignY;

                // check x direction
                Point3d newStart = ptA;
                Point3d newEnd = ptB;

                // Averaging keeps the midpoint fixed: X values of 0 and 0.2 both become 0.1.
                if (tmpAlignY)
                {
                    // align to the X
                    double aveX = (ptA.X + ptB.X) / 2;
                    newStart.X = aveX;
                    newEnd.X = aveX;
                }
                else
                {
                    // align to the Y
                    double aveY = (ptA.Y + ptB.Y) / 2;
                    newStart.Y = aveY;
                    newEnd.Y = aveY;
                }

                // move it back to world
                newStart.Transform(toWorld);
                newEnd.Transform(toWorld);

                // move it back
                newStart += planeOrgVec;
                newEnd += planeOrgVec;

                // find start and end node index and replace them
                int index = 0;
                // Loops over a copy while writing into points by index; points are compared
                // exactly, and every vertex equal to an old endpoint moves, so repeated vertices
                // at the same spot move together.
                foreach (var pt in points.ToArray())
                {
                    if (pt == start) points[index] = newStart;
                    if (pt == end) points[index] = newEnd;
                    index++;

                }

                // The result is always a polyline through the vertices, whatever type the parent
                // curve had.
                PolylineCurve poly = new PolylineCurve(points);

                // While the events are hooked, this replacement raises ReplaceRhinoObject, which
                // reruns the check and refreshes the grid.
                Document.Objects.Replace(selectedGp.ParentID, poly);

                // clean up
                if (recordNumber != 0)
                {
                    Document.EndUndoRecord(recordNumber);
                }

                Document.Views.Redraw();
            }
            catch (Exception ex)
            {
                // Any exception, such as a parent that is not a curve object, ends in this message
                // instead of the redraw.
                Rhino.UI.Dialogs.ShowMessage("Failed to fix non-orthogonal lines: " + ex.Message, "Pollination");
            }

        }


#endregion

    }

}
