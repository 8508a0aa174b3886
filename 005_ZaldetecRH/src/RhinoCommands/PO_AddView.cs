/*
 * Creates Radiance view objects in the current model from selected points, from selected curves,
 * or from the active viewport, depending on one chosen option. Points become views looking along
 * the world X axis. Curves become views at their start point, aimed at their end point. Invalid
 * geometry or views are skipped, and the number of created views is reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

using HarmonySchema = HoneybeeSchema;
using Rhino.Display;
using Rhino.DocObjects;

namespace Zaldetec.RH.RhinoCommands
{
    /// <summary>
    /// Add view command.
    /// </summary>
    public class PO_AddView : Command
    {
        /// <summary>
        /// Set by the constructor, so Instance returns the last command object the host created.
        /// </summary>
        private static PO_AddView _instance;

        public PO_AddView()
        {
            _instance = this;
        }

        ///<summary>The only instance of the PO_AddView command.</summary>
        public static PO_AddView Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return "PO_AddView"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            string msg;
            if (!Core.Utility.CheckIfLicensed(out msg))
            {
                RhinoApp.WriteLine(msg);
                return Result.Failure;
            }
            try
            {
                using (GetOption go = new GetOption())
                {
                    go.SetCommandPrompt("Add from:");
                    int pointsOption = go.AddOption("Points");
                    int linesOption = go.AddOption("Lines");
                    int currentViewOption = go.AddOption("CurrentView");

                    GetResult res = go.Get();
                    var opt = go.Option();
                    // Returns Cancel when no option was chosen. Any option other than Points or
                    // Lines falls through to the active-view branch.
                    if (opt == null) return Result.Cancel;
                    if (opt.Index == pointsOption)
                    {
                        return AddViewFromPoint(doc);
                    }
                    else if (opt.Index == linesOption)
                    {
                        return AddViewFromLine(doc);
                    }
                    else
                    {
                        var activeViewPort = doc.Views.ActiveView.ActiveViewport;
                        ConvertToViewFromActiveRhinoView(doc, activeViewPort);
                        return Result.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                Core.Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }

        private Result AddViewFromPoint(RhinoDoc doc)
        {
            using (GetObject go = new GetObject())
            {
                go.SetCommandPrompt("Select points for camera view locations");
                go.GeometryFilter = ObjectType.Point;
                go.GroupSelect = false;
                go.SubObjectSelect = false;
                // Picks one or more point objects. A cancelled pick is returned as its own command
                // result, and an empty pick returns Failure.
                go.GetMultiple(1, 0);

                if (go.CommandResult() != Result.Success) return go.CommandResult();
                if (go.Objects().Length == 0) return Result.Failure;

                var res = go.Objects();
                List<ObjRef> objs = res.ToList();
                ConvertToViews(doc, objs);
                return Result.Success;
            }
        }

        private Result AddViewFromLine(RhinoDoc doc)
        {
            using (GetObject go = new GetObject())
            {
                go.SetCommandPrompt("Select lines for camera view locations and directions");
                go.GeometryFilter = ObjectType.Curve;
                go.GroupSelect = false;
                go.SubObjectSelect = false;
                // Any curve is accepted, but only its endpoints are used later.
                go.GetMultiple(1, 0);

                if (go.CommandResult() != Result.Success) return go.CommandResult();
                if (go.Objects().Length == 0) return Result.Failure;

                var res = go.Objects();
                List<ObjRef> objs = res.ToList();
                ConvertToViews(doc, objs);
                return Result.Success;
            }
        }

        /// <summary>
        /// Builds a view for each valid point or curve and adds the results in one model call. The
        /// reported count equals the number of views added.
        /// </summary>
        private void ConvertToViews(RhinoDoc doc, List<ObjRef> objs)
        {
            var tol = doc.ModelAbsoluteTolerance;

            var addedViews = 0;
            var views = new List<Core.Objects.ViewObject>();
            foreach (var obj in objs)
            {
                var rhObj = obj.Object();
                Core.Objects.ViewObject viewObj = null;
                if (rhObj is PointObject pointObj)
                {
                    var rhPoint = pointObj.PointGeometry;
                    if (rhPoint is null || !rhPoint.IsValid)
                        continue;
                    // Point views face the world X axis. The view reuses the point's object Id,
                    // whereas curve views get a fresh Guid.
                    viewObj = new Core.Objects.ViewObject(rhPoint, Vector3d.XAxis);
                    viewObj.Id = obj.ObjectId;
                }
                else if (rhObj is CurveObject curveObj)
                {
                    var rhCurve = curveObj.CurveGeometry;

                    if (rhCurve is null || !rhCurve.IsValid)
                        continue;

                    var rhPoint = new Point(rhCurve.PointAtStart);
                    // Direction is end minus start. For example, a curve from (0,0,0) to (0,5,0)
                    // gives a view looking along +Y with vector length 5.
                    var direction = rhCurve.PointAtEnd - rhCurve.PointAtStart;
                    viewObj = new Core.Objects.ViewObject(rhPoint, direction);
                    viewObj.Id = Guid.NewGuid();
                }

                // Skips objects that are neither points nor curves, and views that fail their own
                // validity check.
                if (viewObj is null || !viewObj.IsValid)
                    continue;

                views.Add(viewObj);
                addedViews++;
            }
            Core.ModelEntity.CurrentModel.Add(doc, views);
            RhinoApp.WriteLine($"{addedViews} Radiance Views are created");
        }

        private void ConvertToViewFromActiveRhinoView(RhinoDoc doc, RhinoViewport rhinoViewport)
        {
            var tol = doc.ModelAbsoluteTolerance;
            // The view is built from the viewport's camera. If the result is invalid, nothing is
            // added and no message is printed.
            var  viewObj = new Core.Objects.ViewObject(rhinoViewport, null);

            if (!viewObj.IsValid)
                return;

            viewObj.Id = Guid.NewGuid();
            Core.ModelEntity.CurrentModel.Add(doc, new List<Core.Objects.ViewObject> { viewObj });
            RhinoApp.WriteLine($"1 Radiance View [{rhinoViewport.Name}] is created");
        }
    }
}
