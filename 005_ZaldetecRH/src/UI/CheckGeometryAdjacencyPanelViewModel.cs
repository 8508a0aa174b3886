/*
 * Shows and maintains the results of an adjacency check on Rhino objects. Update takes a document
 * serial number, source objects and two tolerances, clears old results, groups points from curves
 * and breps and publishes them to a bound collection, a count and a point display. Changing either
 * tolerance, ending any command or changing the layer table runs Update again on the stored
 * objects. Replacing one of those objects with a curve swaps it into the list before rechecking.
 * State is reached through the static Instance, so the most recently constructed view model
 * receives every event.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Eto;
using Eto.Forms;
using Eto.Drawing;
using Rhino.UI;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Newtonsoft.Json.Linq;
using Rhino.Commands;
using Command = Rhino.Commands.Command;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Input;
using Zaldetec.RH.RhinoCommands;
using Rhino.DocObjects.Custom;
using Rhino.UI.Gumball;
using Core;

namespace Zaldetec.RH.UI
{
    /// <summary>
    /// Holds the result list and settings for one check; Update must run first, because the
    /// tolerances, source list and document serial number all start empty or zero.
    /// </summary>
    internal class CheckGeometryAdjacencyPanelViewModel : ViewModel
    {
        public uint DocumentRuntimeSerialNumber { get; private set; }
        private double _minTol;
        private double _maxTol;
        public RhinoDoc Document
        {
            // Looked up again on every access, so this gives null once the document with that
            // serial number is gone.
            get { return RhinoDoc.FromRuntimeSerialNumber(this.DocumentRuntimeSerialNumber); }
        }

        /// <summary>
        /// Gets the flattened point list from Update and is switched off by Clear.
        /// </summary>
        private DrawPointGroups _displayConduit = new DrawPointGroups();
        /// <summary>
        /// Each Recheck works on this list, and RecheckForReplacement swaps entries in it by Id.
        /// </summary>
        private List<RhinoObject> _sourceObjs = new List<RhinoObject>();

        private string _name = "Check Geometries";
        private string _total = "0";

        internal string Name
        {
            get { return this._name; }
            set { SetProperty(value, ref this._name, nameof(Name)); }
        }


        internal double MinTol
        {
            get { return this._minTol; }
            set
            {
                // An equal value returns early, so binding the same number again does not rebuild
                // every group.
                if (this._minTol == value)
                    return;

                SetProperty(value, ref this._minTol, nameof(MinTol));

                // Rebuilds all results with the new value.
                this.Recheck();
            }
        }


        internal double MaxTol
        {
            get { return this._maxTol; }
            set
            {
                if (this._maxTol == value)
                    return;
                SetProperty(value, ref this._maxTol, nameof(MaxTol));
                this.Recheck();
            }
        }
        internal string TotalCount
        {
            get { return this._total; }
            set { SetProperty(value, ref this._total, nameof(TotalCount)); }
        }



        private ExtendedObservableCollection<PointGroup> _pointGroupCollection = new ExtendedObservableCollection<PointGroup>();
        internal ExtendedObservableCollection<PointGroup> PointGroupCollection
        {
            get
            {
                return this._pointGroupCollection;
            }
            set
            {
                SetProperty(value, ref this._pointGroupCollection, nameof(PointGroupCollection));
            }
        }

        internal RelayCommand CheckObjCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // The dialog is closed first; which check runs next depends on the static flag
                    // from the last Update.
                    Dialog_CheckGeometryAdjacency.Instance?.Close();
                    if (_checkCurves)
                    {
                        PO_Check2DPlans.CheckAdjacency(this.Document, this.MaxTol, this.MinTol);
                    }
                    else
                    {
                        PO_CheckGeometryAdjacency.CheckAdjacency(this.Document, this.MaxTol, this.MinTol);
                    }
                });
            }
        }

        internal RelayCommand<PointGroup> ZoomToSelectCommand
        {
            get
            {
                return new RelayCommand<PointGroup>((PointGroup selectedGp) =>
                {
                    // A null selection is ignored, so clearing the grid selection does not move
                    // the view.
                    if (selectedGp == null) return;
                    var bc = selectedGp.BoundingBox;
                    this.ZoomToBC(bc);
                });
            }
        }


        internal RelayCommand ZoomToAllCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Joins the points of every group into one box, so the view frames all results
                    // at once.
                    var allPts = this.PointGroupCollection.SelectMany(c => c.Points);
                    var bb = new BoundingBox(allPts);
                    this.ZoomToBC(bb);
                });
            }
        }

        private void ZoomToBC(BoundingBox bc)
        {
            // Grows the box by MinTol on every side, so a group whose points all coincide still
            // has a size; a single point with MinTol 0.01 becomes a cube 0.02 wide.
            bc.Inflate(this.MinTol);
            // The view zooms and recenters only when the box is valid.
            if (bc.IsValid)
            {
                RhinoViewport vp = this.Document.Views.ActiveView.ActiveViewport;
                vp.ZoomBoundingBox(bc);

                var c = bc.Center;
                vp.SetCameraTarget(c, true);
            }
        }

        /// <summary>
        /// Static, so CheckObjCommand and every instance use the mode from the most recent Update.
        /// </summary>
        static bool _checkCurves;
        public static CheckGeometryAdjacencyPanelViewModel Instance;
        /// <summary>
        /// Resets the shared instance: empties the list, hides the points, sets the count to "0"
        /// and redraws.
        /// </summary>
        public static void Clear()
        {
            if (Instance == null) return;

            Instance.PointGroupCollection.Clear();
            Instance._displayConduit.Enabled = false;
            Instance.TotalCount = "0";
            Instance.RedrawDoc();
        }

        public CheckGeometryAdjacencyPanelViewModel()
        {
            // Event handlers and Clear reach the view model through this field, so a later
            // instance replaces an earlier one.
            Instance = this;
        }
        public void Update(uint documentRuntimeSerialNumber, List<RhinoObject> sourceObjs, double minTol, double maxTol, bool checkCurves)
        {
            this.DocumentRuntimeSerialNumber = documentRuntimeSerialNumber;

            // Runs before the new results are built, so groups from an earlier run never pile up
            // in the collection.
            CheckGeometryAdjacencyPanelViewModel.Clear();


            // The backing fields are set directly so no nested Recheck runs on the old objects.
            SetProperty(maxTol, ref this._maxTol, nameof(MaxTol));
            SetProperty(minTol, ref this._minTol, nameof(MinTol));
            this._sourceObjs = sourceObjs;
            CheckGeometryAdjacencyPanelViewModel._checkCurves = checkCurves;

            if (this._sourceObjs != null && this._sourceObjs.Any())
            {
                // Each object is looked up again by Id, so the groups use the geometry currently
                // in the document and not a stale copy.
                sourceObjs = sourceObjs.Select(c => new ObjRef(c.Id).Object()).ToList();

                var curves = sourceObjs.OfType<CurveObject>().Select(c => c.CurveGeometry).ToList();

                var pointGroups_Curves = curves.GetPointGroups(maxTol, minTol);

                // Brep and extrusion objects both become Breps here, so they go through one
                // grouping call.
                var breps = sourceObjs.Where(c => ((c is BrepObject) || (c is ExtrusionObject))).Select(c => Brep.TryConvertBrep(c.Geometry)).ToList();
                var pointGroups_Breps = breps.GetPointGroups(maxTol, minTol);

                // Curve groups and brep groups are built separately and then listed curves first.
                var pointGroups = pointGroups_Curves.Concat(pointGroups_Breps).ToList();

                String errorMsg = $"{pointGroups.Count} point groups were found with distance [{maxTol} - {minTol}]!";
                RhinoApp.WriteLine(errorMsg);

                this.TotalCount = pointGroups.Count.ToString();

                // This query runs when it is enumerated, once by AddRange and once more for the
                // display points below.
                var pointGroupList = pointGroups.Select(c => new PointGroup(c));
                this.PointGroupCollection.AddRange(pointGroupList);

                if (_displayConduit != null)
                {
                    _displayConduit.Points = pointGroupList.SelectMany(c => c.Points).ToList();
                    _displayConduit.Enabled = true;
                }

            }
            // Set even with no source objects, so the title follows the mode on every call.
            this.Name = checkCurves ? "Check 2D Plans" : "Check Geometries";

        }

        private void Recheck()
        {
            if (this._sourceObjs == null || !this._sourceObjs.Any()) return;
            // Passes a copy, since Update assigns the list it receives back to the field.
            var ids = this._sourceObjs.ToList();

            this.Update(this.DocumentRuntimeSerialNumber, ids, this.MinTol, this.MaxTol, _checkCurves);
            this.RedrawDoc();
        }

        private void RecheckForReplacement(CurveObject newCurve)
        {
            if (newCurve == null) return;

            if (this._sourceObjs == null || !this._sourceObjs.Any()) return;
            // Drops the entry whose Id matches the replacement.
            var sourceObjs = this._sourceObjs.Where(c => c.Id != newCurve.Id).ToList();
            // An unchanged count means the replaced object was not part of this check, so nothing
            // is rebuilt.
            if (sourceObjs.Count == this._sourceObjs.Count) return;
            sourceObjs.Add(newCurve);

            this.Update(this.DocumentRuntimeSerialNumber, sourceObjs, this.MinTol, this.MaxTol, _checkCurves);
            this.RedrawDoc();
        }

        private void RedrawDoc()
        {
            // Null-conditional, so a document that no longer exists skips the redraw.
            this.Document?.Views?.Redraw();
        }

        /// <summary>
        /// Static, so the handlers are attached once for all instances; Unhook must run before Hook
        /// can attach them again.
        /// </summary>
        static bool _events_hooked = false;
        internal void HookRhinoEvents()
        {
            if (!_events_hooked)
            {
                UnhookRhinoEvents();
                Command.EndCommand += Command_EndCommand;
                RhinoDoc.ReplaceRhinoObject += this.RhinoDoc_ReplaceRhinoObject;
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
                Command.EndCommand -= Command_EndCommand;
                RhinoDoc.ReplaceRhinoObject -= this.RhinoDoc_ReplaceRhinoObject;
                RhinoDoc.LayerTableEvent -= RhinoDoc_LayerTableEvent;
                RhinoDoc.EndOpenDocument -= RhinoDoc_CloseDocument;
                RhinoDoc.NewDocument -= RhinoDoc_CloseDocument;

                _events_hooked = false;
            }
        }

        private void RhinoDoc_CloseDocument(object sender, DocumentEventArgs e)
        {
            Dialog_CheckGeometryAdjacency.Instance?.Close();
        }

        private void RhinoDoc_ReplaceRhinoObject(object sender, RhinoReplaceObjectEventArgs e)
        {
            // Gives the new object the old object's Id, so the Id match in RecheckForReplacement
            // finds it; objects that are not curves arrive as null and are ignored.
            e.NewRhinoObject.Id = e.ObjectId;
            Instance.RecheckForReplacement(e.NewRhinoObject as CurveObject);
        }

        private static void RhinoDoc_LayerTableEvent(object sender, LayerTableEventArgs e)
        {
            // A layer change runs a full recheck on the stored objects.
            Instance.Recheck();
        }

        private static void Command_EndCommand(object sender, CommandEventArgs e)
        {
            // Every finished command triggers a recheck, so edits made by commands are reflected
            // in the list.
            Instance.Recheck();
        }
    }
}
