/*
 * Snaps selected geometry onto grid planes the user picks, then replaces the originals in the
 * document. RunCommand reads a stored threshold and lets GetSnapGridSystem build a SnapGridSystem
 * from command-line options, whose axis options call the two GetSnapGridAxes overloads to collect
 * per-axis snap coordinates or vertical XY lines. Honeybee top hosts are snapped as model objects
 * and rebuilt into new Rhino objects, while plain Rhino geometry is snapped as a Brep and re-added
 * with copied attributes. Both overloads share one static DisplaySelectedSnapGrids conduit that
 * previews the picked planes while the user accepts or rejects them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.Display;

using Core;
using Core.Objects;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_AlignToGrid : Command
    {
        /// <summary>
        /// Set by the constructor so Instance returns the command object Rhino created.
        /// </summary>
        static PO_AlignToGrid _instance;
        /// <summary>
        /// Preview conduit shared by both GetSnapGridAxes overloads; it is created on first use and
        /// kept for later runs, and each preview replaces its plane list.
        /// </summary>
        static DisplaySelectedSnapGrids _display;

        public PO_AlignToGrid()
        {
            _instance = this;
        }

        public static PO_AlignToGrid Instance => _instance;

        public override string EnglishName => "PO_AlignToGrid";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!Utility.CheckIfLicensed(out string msg))
            {
                RhinoApp.WriteLine(msg);
                return Result.Failure;
            }

            try
            {
                var valid = Utility.CheckUnit();
                if (!valid)
                    return Result.Failure;

                // The model tolerance feeds the default threshold and the Brep snapping of
                // non-Honeybee objects.
                var tol = doc.ModelAbsoluteTolerance;

                var rc = RhinoGet.GetMultipleObjects("Select geometries", false,
                    ObjectType.Surface | ObjectType.Brep | ObjectType.Extrusion, out ObjRef[] objRefs);
                if (rc != Result.Success)
                    return rc;

                if (objRefs == null || !objRefs.Any())
                    return Result.Nothing;

                // A threshold saved by an earlier run wins; otherwise it defaults to ten times the
                // model tolerance, e.g. 0.01 for a tolerance of 0.001.
                if (!Settings.TryGetDouble("threshold", out double threshold))
                    threshold = tol * 10;

                rc = GetSnapGridSystem(threshold, out SnapGridSystem gridSys);
                if (rc != Result.Success)
                    return rc;

                // Stores the threshold the user ended with so the next run starts from it.
                Settings.SetDouble("threshold", gridSys.Threshod);

                // Deferred query over the picked objects; it is enumerated again by each later
                // use, namely the two filters and the count at the end.
                var hbObjs = objRefs.Select(c => c.Object());
                // Honeybee objects that are not top hosts are skipped by both loops, so they
                // change only through their host's rebuild.
                var shadesOnBaseHostObjs = hbObjs.OfType<HoneybeeBrepObject>()
                    .Where(c => c.IsTopHost);

                var newObjs = new List<HoneybeeBrepObject>();
                var errors = new List<Exception>();
                var replacedIds = new List<Guid>();
                foreach (var item in shadesOnBaseHostObjs)
                {
                    HoneybeeBrepObject newObj = null;
                    // Each case converts the Rhino object to its Honeybee model, snaps that model
                    // and builds a new Rhino object in doc; a failure in any step is recorded and
                    // the loop moves on to the next host.
                    try
                    {
                        switch (item)
                        {
                            case RoomObject r:
                                newObj = Core.Convert.ToRHRoom(
                                    Extension.SnapToGrid(r.ToHBObject(), gridSys), doc);
                                break;
                            case ApertureObject a:
                                newObj = Core.Convert.ToRHOrphanedAperture(
                                    Extension.SnapToGrid(a.ToHBObject(), gridSys), doc);
                                break;
                            case DoorObject d:
                                newObj = Core.Convert.ToRHOrphanedDoor(
                                    Extension.SnapToGrid(d.ToHBObject(), gridSys), doc);
                                break;
                            case ShadeObject s:
                                newObj = Core.Convert.ToRHOrphanedShade(
                                    Extension.SnapToGrid(s.ToHBObject(), gridSys), doc);
                                break;
                            case OrphanedFaceObject o:
                                newObj = Core.Convert.ToRHOrphanedFace(
                                    Extension.SnapToGrid(o.ToHBObject(), gridSys), doc);
                                break;
                            default:
                                // Any other Honeybee type ends up in errors through the catch
                                // below, and its original object stays as it is.
                                throw new NotSupportedException(
                                    $"{item.GetType().Name} is not supported.");
                        }
                    }
                    catch (Exception ex)
                    {
                        errors.Add(ex);
                    }

                    // Only a rebuilt host queues its own id and its children's ids for deletion,
                    // so the old host and its sub-objects are removed together.
                    if (newObj != null)
                    {
                        newObjs.Add(newObj);
                        replacedIds.Add(item.Id);
                        replacedIds.AddRange(item.ChildObjects.Select(c => c.ObjectId));
                    }
                }

                // Objects without Honeybee data are snapped as raw Breps.
                var objFilters = hbObjs
                    .Where(c => !(c is HoneybeeBrepObject));
                foreach (var item in objFilters)
                {
                    try
                    {
                        var obj = Brep.TryConvertBrep(item.Geometry);
                        // Unlike the Honeybee snapping above, this overload also takes the model
                        // tolerance.
                        var snapped = Extension.SnapToGrid(obj, gridSys, tol);
                        var attributes = item.Attributes.Duplicate();
                        // The original id is queued only when the snapped copy was actually added,
                        // so a failed add keeps the old object.
                        if (doc.Objects.AddBrep(snapped, attributes) != Guid.Empty)
                            replacedIds.Add(item.Id);
                    }
                    catch (Exception ex)
                    {
                        errors.Add(ex);
                    }
                }

                // Distinct passes each id to Delete only once; the true argument runs the delete
                // quietly.
                var idsToDelete = replacedIds
                    .Distinct();
                // Only objects that were replaced are deleted, so a failed or skipped element
                // stays in the document.
                doc.Objects.Delete(idsToDelete, true);

                // Deferred filter that picks the hosts whose ids were queued, i.e. those that got
                // a replacement object.
                var replacedHosts = shadesOnBaseHostObjs.Where(c => replacedIds.Contains(c.Id));
                // These two actions remove or re-add exactly the replaced hosts in the current
                // model, and Add receives them together with the new objects.
                Action deleteOriginals = () =>
                    ModelEntity.CurrentModel.Delete(replacedHosts);
                Action restoreOriginals = () =>
                    ModelEntity.CurrentModel.Add(replacedHosts);
                ModelEntity.CurrentModel.Add<HoneybeeBrepObject>(doc, newObjs, deleteOriginals, restoreOriginals);

                // The count covers every picked object, including ones that failed or were
                // skipped.
                RhinoApp.WriteLine($"{hbObjs.Count()} geometries are checked.");

                // Errors are raised only after every object has been processed and the document
                // updated, so successful replacements stay; the outer catch shows the combined
                // message and returns Failure.
                if (errors.Any())
                {
                    var errorMsg = string.Join(Environment.NewLine,
                        errors.Select(c => c.Message));
                    throw new Exception($"Found {errors.Count} errors:{Environment.NewLine}" +
                        $"{errorMsg}");
                }

                return Result.Success;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }

        /// <summary>
        /// Collects vertical snap lines for the combined XY option. Each picked curve is reduced to
        /// the straight line between its end points, SnapGridSystem.GetValidXYAxes filters these
        /// with threshold, and the valid lines are previewed as vertical planes; answering No
        /// discards them and starts the pick again by recursion, while an empty or cancelled pick
        /// returns an empty list.
        /// </summary>
        static List<Line> GetSnapGridAxes(string axisName, double threshold)
        {
            _display = _display ?? new DisplaySelectedSnapGrids();

            var vlines = new List<Line>();

            using (var gs = new GetObject()
            {
                GeometryFilter = ObjectType.Curve,
                SubObjectSelect = false
            })
            {
                gs.SetCommandPrompt("(optional) Select lines for XY vertical axis snap plane. Note: this would overwrite individual settings for X and Y axes.");
                gs.EnableClearObjectsOnEntry(true);
                gs.EnablePreSelect(false, true);

                gs.AcceptNothing(true);
                gs.EnableUnselectObjectsOnExit(true);
                // Zero for both counts allows any number of curves, and AcceptNothing lets the
                // user press Enter to skip.
                gs.GetMultiple(0, 0);
                // Anything but a successful pick yields an empty list, which the caller stores as
                // the vertical axes.
                if (gs.CommandResult() != Result.Success)
                {
                    RhinoApp.WriteLine($"0 {axisName} axis snap plane is selected");
                    return vlines;
                }

                var objRefs = gs.Objects();
                var objs = objRefs.Select(c => c.Object());

                // Only the end points count, so an arc or a polyline becomes the chord between its
                // ends.
                var lines = objs.OfType<CurveObject>().Select(c => c.CurveGeometry)
                    .Select(c => new Line(c.PointAtStart, c.PointAtEnd));

                vlines = SnapGridSystem.GetValidXYAxes(lines, threshold);

                // Lines rejected by GetValidXYAxes are counted, e.g. five picked and three valid
                // reports 2 ignored.
                var diff = lines.Count() - vlines.Count;
                if (diff > 0)
                    RhinoApp.WriteLine($"{diff} invalid line(s) are ignored");

                if (vlines.Any())
                {
                    // The preview shows only while the Yes/No prompt is open, and the conduit is
                    // disabled right after the answer.
                    _display.SetPlanes(vlines);
                    _display.Enabled = true;
                    RhinoDoc.ActiveDoc.Views.Redraw();
                    var flag = true;
                    RhinoGet.GetBool("Accept", true, "No", "Yes", ref flag);
                    _display.Enabled = false;

                    // A No answer restarts the pick, and its result replaces this one.
                    if (!flag)
                        return GetSnapGridAxes(axisName, threshold);

                    RhinoDoc.ActiveDoc.Views.Redraw();
                }
                else
                {
                    RhinoApp.WriteLine($"No valid {axisName} axis is selected");
                }
            }

            return vlines;
        }

        /// <summary>
        /// Collects snap coordinates along one world axis: axisFunc picks the coordinate, e.g. p
        /// =&gt; p.X, and basePlane is the world plane normal to that axis, used for the preview.
        /// Points give their coordinate directly, and a curve counts only when both of its ends
        /// share that coordinate within the model tolerance. As in the XY overload, No restarts the
        /// pick, and an empty or cancelled pick returns an empty list.
        /// </summary>
        static List<double> GetSnapGridAxes(string axisName, Func<Point3d, double> axisFunc, 
            Plane basePlane, double threshold)
        {
            _display = _display ?? new DisplaySelectedSnapGrids();

            var snapValues = new List<double>();

            using (var gs = new GetObject()
            {
                GeometryFilter = ObjectType.Curve | ObjectType.Point,
                SubObjectSelect = false
            })
            {
                gs.SetCommandPrompt($"Select points or lines for {axisName} axis snap plane (optional)");
                gs.EnableClearObjectsOnEntry(true);
                gs.EnablePreSelect(false, true);

                gs.AcceptNothing(true);
                gs.EnableUnselectObjectsOnExit(true);
                gs.GetMultiple(0, 0);
                if (gs.CommandResult() != Result.Success)
                {
                    RhinoApp.WriteLine($"0 {axisName} axis snap plane is selected");
                    return snapValues;
                }

                var objRefs = gs.Objects();
                var objs = objRefs.Select(c => c.Object());


                var pts = objs.OfType<PointObject>()
                    .Select(c => c.PointGeometry.Location);

                var curves = objs.OfType<CurveObject>()
                    .Select(c => c.CurveGeometry);

                var tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                // For X, a line from (2,0,0) to (2,5,3) passes, while one from (2,0,0) to (4,0,0)
                // is dropped.
                var axialCurves = curves
                    .Where(c => Math.Abs(axisFunc(c.PointAtStart) - axisFunc(c.PointAtEnd)) <= tol)
                    .ToList();

                // check if there is different axial curve
                var diffCount = curves.Count() - axialCurves.Count;
                // Rejected curves are reported both in a dialog and on the command line.
                if (diffCount > 0)
                {
                    var strSg = diffCount == 1 ? $"There is one line is" :
                        $"There are {diffCount} lines are";
                    var ssg = $"{strSg} ignored as " +
                        $"they don't align with the current global CPlane {axisName} axis";
                    Rhino.UI.Dialogs.ShowMessage(ssg, "Pollination");
                    RhinoApp.WriteLine($"{ssg}");
                }

                // The mid-length point stands for each kept curve, and only its coordinate along
                // the axis is used; the X example above gives 2.
                var ptsOnCurves = axialCurves
                    .Select(c => c.PointAtNormalizedLength(0.5));

                var allPts = pts.Concat(ptsOnCurves);

                // Points and curve midpoints are merged, so a value repeats when two picks share a
                // coordinate.
                snapValues = allPts.Select(c => axisFunc(c)).ToList();

                if (snapValues.Any())
                {
                    // Each value is previewed as a copy of basePlane moved to its picked point.
                    _display.SetPlanes(allPts, basePlane);
                    _display.Enabled = true;
                    RhinoDoc.ActiveDoc.Views.Redraw();
                    var flag = true;
                    RhinoGet.GetBool("Accept", true, "No", "Yes", ref flag);
                    _display.Enabled = false;

                    // A No answer restarts the pick, and its result replaces this one.
                    if (!flag)
                        return GetSnapGridAxes(axisName, axisFunc, basePlane, threshold);

                    RhinoDoc.ActiveDoc.Views.Redraw();
                }
                else
                {
                    RhinoApp.WriteLine($"No valid {axisName} axis is selected");
                }
            }

            return snapValues;
        }
        /// <summary>
        /// Runs the options prompt that fills gridSys. Options are numbered in the order added:
        /// Threshold 1, SnapX 2, SnapY 3, SnapZ 4, SnapXY 5, which is why only indexes 2 to 4 read
        /// an enum value. Choosing an axis option replaces that axis's values and asks for picks
        /// only for Custom or Both. Enter finishes with Success; any other result returns Cancel
        /// with gridSys only partly filled.
        /// </summary>
        static Result GetSnapGridSystem(double threshold, out SnapGridSystem gridSys)
        {
            var rc = Result.Cancel;

            gridSys = new SnapGridSystem { Threshod = threshold };

            using (var go = new GetOption())
            {
                go.SetCommandPrompt("Options");
                go.AcceptNothing(true);

                // threshold option
                var optNum = new OptionDouble(threshold, true, 0.0);
                // custom or none
                var optNaked = new OptionToggle(false, "None", "Custom");

                // The threshold option has a lower limit of 0, so it cannot go negative.
                go.ClearCommandOptions();
                go.AddOptionDouble("Threshold", ref optNum);
                var listOptionX = go.AddOptionEnumList("SnapX", SnapGridSystem.SnapOptions.None);
                var listOptionY = go.AddOptionEnumList("SnapY", SnapGridSystem.SnapOptions.None);
                var listOptionZ = go.AddOptionEnumList("SnapZ", SnapGridSystem.SnapOptions.None);
                var optionOnXY = go.AddOptionToggle("SnapXY", ref optNaked);

                while (true)
                {
                    var res = go.Get();
                    if (res == GetResult.Option)
                    {
                        // threshold is refreshed on every option event, so the axis prompts below
                        // get the value shown at that moment.
                        threshold = optNum.CurrentValue;

                        var isCustom = false;
                        var optValue = SnapGridSystem.SnapOptions.None;
                        var optIndex = go.OptionIndex();
                        if (optIndex > 1 && optIndex < 5)
                        {
                            optValue = go.GetSelectedEnumValue<SnapGridSystem.SnapOptions>();
                            // Both is treated like Custom: each asks the user for picks.
                            isCustom = optValue == SnapGridSystem.SnapOptions.Custom
                                || optValue == SnapGridSystem.SnapOptions.Both;
                        }

                        if (listOptionX == optIndex)
                        {
                            // A non-custom choice such as None clears any X values picked before.
                            gridSys.XAxes = isCustom ?
                                GetSnapGridAxes("X", p => p.X, Plane.WorldYZ, threshold) :
                                new List<double>();
                            gridSys.OptionX = optValue;
                        }
                        else if (listOptionY == optIndex)
                        {
                            gridSys.YAxes = isCustom ?
                                GetSnapGridAxes("Y", p => p.Y, Plane.WorldZX, threshold) :
                                new List<double>();
                            gridSys.OptionY = optValue;
                        }
                        else if (listOptionZ == optIndex)
                        {
                            gridSys.ZAxes = isCustom ?
                                GetSnapGridAxes("Z", p => p.Z, Plane.WorldXY, threshold) :
                                new List<double>();
                            gridSys.OptionZ = optValue;
                        }
                        else if (optionOnXY == optIndex)
                        {
                            // The toggle asks for vertical lines only when switched to Custom, and
                            // switching back to None clears them.
                            gridSys.CustomVerticalAxes = optNaked.CurrentValue ?
                                GetSnapGridAxes("XY", threshold) :
                                new List<Line>();
                        }
                        else
                        {
                            // Reached only for the Threshold option, which commits the new value
                            // to gridSys.
                            gridSys.Threshod = optNum.CurrentValue;
                        }
                    }
                    else if (res == GetResult.Nothing)
                    {
                        // Enter ends the prompt and accepts the current settings.
                        rc = Result.Success;
                        break;
                    }
                    else
                    {
                        rc = Result.Cancel;
                        break;
                    }
                }
            }

            return rc;
        }
    }

    /// <summary>
    /// Same command under an older name: it shows a deprecation notice, then runs PO_AlignToGrid's
    /// logic unchanged.
    /// </summary>
    public class PO_SnapToGrid : PO_AlignToGrid
    {
        public override string EnglishName => "PO_SnapToGrid";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Rhino.UI.Dialogs.ShowMessage(
                "PO_SnapToGrid is deprecated, please use PO_AlignToGrid instead.",
                "Pollination");

            return base.RunCommand(doc, mode);
        }
    }

    /// <summary>
    /// Display conduit that draws preview construction planes for picked snap values; it draws only
    /// while Enabled, which the callers switch on around the Accept prompt.
    /// </summary>
    class DisplaySelectedSnapGrids : DisplayConduit
    {
        /// <summary>
        /// Each SetPlanes call replaces this list rather than appending to it, so a preview shows
        /// only the latest pick.
        /// </summary>
        List<ConstructionPlane> planes = new List<ConstructionPlane>();

        public DisplaySelectedSnapGrids()
        {
        }

        /// <summary>
        /// Every preview plane uses four grid lines, with dark red thin lines.
        /// </summary>
        private static ConstructionPlane CreatePreview(Plane p)
        {
            var cPlane = new ConstructionPlane();
            cPlane.GridLineCount = 4;
            cPlane.ThinLineColor = Color.DarkRed;
            cPlane.Plane = p;
            return cPlane;
        }

        public void SetPlanes(IEnumerable<Point3d> values, Plane basePlane)
        {
            planes = new List<ConstructionPlane>();

            foreach (var item in values)
            {
                // Copying basePlane keeps its orientation; only the origin moves to the picked
                // point.
                var p = basePlane.Clone();
                p.Origin = item;
                var cp = CreatePreview(p);
                planes.Add(cp);
            }
        }

        public void SetPlanes(IEnumerable<Line> lines)
        {
            planes = new List<ConstructionPlane>();

            foreach (var item in lines)
            {
                // Plane through the line's midpoint, spanned by its direction and world Z, i.e.
                // the vertical plane that contains the line.
                var p = new Plane(item.PointAt(0.5), item.Direction, Vector3d.ZAxis);
                var cp = CreatePreview(p);
                planes.Add(cp);
            }
        }

        protected override void PostDrawObjects(DrawEventArgs e)
        {
            base.PostDrawObjects(e);

            if (planes != null)
            {
                foreach (var item in planes)
                {
                    e.Display.DrawConstructionPlane(item);
                }
            }
        }
    }
}
