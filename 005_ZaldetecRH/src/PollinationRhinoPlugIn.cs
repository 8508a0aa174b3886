/*
 * Connects Rhino's document, selection, display and command events to the building-model entities
 * held in ModelEntityTable and Core.ModelEntity.CurrentModel. Command_BeginCommand builds a
 * RhinoEventPrep for commands that pass its filter and records the next runtime serial number. The
 * add, replace, delete, undelete and before-transform handlers then log affected objects into that
 * prep while the command runs. Command_EndCommand reads the log and dispatches to one handler per
 * command kind. Each handler rebuilds typed objects from the data on their geometry, replaces them
 * in the document inside an undo record, updates the model and returns the objects to reselect.
 * ClearUp swaps in a parameterless prep, and ReadDocument/WriteDocument keep the entity table in a
 * plug-in chunk versioned 1.0.
 */
using Zaldetec.RH.UI;
using Core.Entity;
using Pollination.Key;
using PollinationSDK;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.UI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zaldetec.RH
{
    using Core;
    using Core.Objects;

    ///<summary>
    /// <para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
    /// class. DO NOT create instances of this class yourself. It is the
    /// responsibility of Rhino to create an instance of this class.</para>
    ///</summary>
    public class PollinationRhinoPlugIn : PlugIn
    {
        /// <summary>
        /// Exposes the shared table singleton; ReadDocument and WriteDocument go through this
        /// property, so reading a file repopulates the same instance that the rest of the plug-in
        /// uses.
        /// </summary>
        public ModelEntityTable ModelEntityTable => ModelEntityTable.Instance;
        /// <summary>
        /// Loading at startup means the constructor runs and hooks every document, command and
        /// display event before any document is opened, so the first EndOpenDocument is already
        /// seen.
        /// </summary>
        public override PlugInLoadTime LoadTime => PlugInLoadTime.AtStartup;

        /// <summary>
        /// Set once in the constructor; Rhino creates the single instance, so this stays the one
        /// object whose handlers are hooked.
        /// </summary>
        public static PollinationRhinoPlugIn Instance { get; private set; }
        /// <summary>
        /// Reads the static editing flag on the orphaned-object mouse callback type; drawing,
        /// saving, closing, copying and joining all branch on it.
        /// </summary>
        public static bool IsEditingMode => OrphanedObjectMouseCallback.IsEditing;

        /// <summary>
        /// Created and enabled in the constructor and never disabled here, so it listens to mouse
        /// input for as long as the plug-in is loaded.
        /// </summary>
        private OrphanedObjectMouseCallback m_mc;
        private AnalyticalMeshMouseCallback mesh_callback;

        /// <summary>
        /// Re-entrancy guard: RhinoDoc_SelectObjects selects more objects itself, which raises
        /// SelectObjects again; while this is true the nested call returns at once instead of
        /// expanding a second time.
        /// </summary>
        private bool _isSelecting = false;
        /// <summary>
        /// Flag the operation is selecting, don't raise SelectObjcts
        /// </summary>
        public static bool IsSelectingByManager = false;

        /// <summary>
        /// Same guard for the deselect handlers, which call doc.Objects.Select(..., false) and so
        /// raise DeselectObjects again; RhinoDoc_DeselectAllObjects also checks it.
        /// </summary>
        private bool _isDeselecting = false;

        /// <summary>
        /// Per-command log of what Rhino did. It starts as a parameterless prep, is replaced in
        /// Command_BeginCommand and is reset by ClearUp. Whenever its IsValid is true, the draw and
        /// selection handlers skip their work.
        /// </summary>
        private RhinoEventPrep _eventPrep = new RhinoEventPrep();
        public PollinationRhinoPlugIn()
        {
            // Assigned before anything else so any code reached from the later setup that reads
            // Instance finds this object.
            Instance = this;

            // Starts an empty entity table; the NewDocument and EndOpenDocument handlers reset it
            // again for each new file.
            ModelEntityTable.New();

            // The three selection hooks expand a pick on any child to its top host and children,
            // and raise the static End*HBObjects events for the UI.
            RhinoDoc.SelectObjects += RhinoDoc_SelectObjects;
            RhinoDoc.DeselectObjects += RhinoDoc_DeselectObjects;
            RhinoDoc.DeselectAllObjects += RhinoDoc_DeselectAllObjects;

            // Document lifecycle hooks: reset the model on new or opened files, and leave editing
            // mode on final saves and on close.
            RhinoDoc.EndOpenDocument += RhinoDoc_EndOpenDocument;
            RhinoDoc.BeginSaveDocument += RhinoDoc_BeginSaveDocument;
            RhinoDoc.CloseDocument += RhinoDoc_CloseDocument;
            RhinoDoc.NewDocument += RhinoDoc_NewDocument;

            // On application close the license is deactivated, with any exception swallowed.
            RhinoApp.Closing += RhinoApp_Closing;

            // Activating a view triggers a redraw of every view in its document.
            RhinoView.SetActive += RhinoView_SetActive;

            // Must run in the constructor so that command and object events are tracked from the
            // very first command.
            HookRhinoEvents();

            // The handler on the transparent pre-draw pass draws the solid objects, and the
            // post-draw handler draws the transparent ones plus the analysis legends.
            DisplayPipeline.PreDrawTransparentObjects += DisplayPipeline_PreDrawTransparentObjects;
            DisplayPipeline.PostDrawObjects += DisplayPipeline_PostDrawObjects;

            // The orphaned-object callback's type also holds the static editing state behind
            // IsEditingMode; the analytical-mesh callback is enabled alongside it.
            m_mc = m_mc == null ? new OrphanedObjectMouseCallback() : m_mc;
            m_mc.Enabled = true;

            mesh_callback = mesh_callback == null ? new AnalyticalMeshMouseCallback() : mesh_callback;
            mesh_callback.Enabled = true;

            // Setup the serilog logger
            LogHelper.SetupLogger("logs.pollination.RH.txt");
            // Assigin the custom loger to Helper class and ToolsLib class
            // so we can have logging from all projects
            PollinationSDK.Helper.Logger = LogHelper.Log;
            // Routes both the SDK helper and the license key class to the same logger, so messages
            // from those libraries land in the same log file.
            Key.Logger = LogHelper.Log;

            // Deferred to the first Idle event so the license dialog and the preload happen once
            // the main window exists, not during plug-in construction.
            Rhino.RhinoApp.Idle += OnIdle;

            // License setup is done here, before the Idle handler calls CheckIfLicensed, so the
            // check runs against an initialized license context.
            Core.Utility.SetupLicenseLexActivator();
        }

        /// <summary>
        /// One-shot startup task: shows a license error if needed, then preloads the Python
        /// components in both cases.
        /// </summary>
        private void OnIdle(object sender, EventArgs e)
        {
            // Unsubscribes first because Idle fires repeatedly; without this the license check and
            // preload would run on every idle tick.
            Rhino.RhinoApp.Idle -= OnIdle;

            // When the check fails, the returned message is shown in a topmost, application-modal
            // error dialog owned by the main window; loading continues after it is dismissed.
            var isLicensed = Core.Utility.CheckIfLicensed(out string message);
            if (!isLicensed)
            {
                var mainWindow = Rhino.UI.RhinoEtoApp.MainWindow;
                Rhino.UI.Dialogs.ShowMessage(mainWindow, message, "Pollination", ShowMessageButton.OK, ShowMessageIcon.Error,
                    ShowMessageDefaultButton.Button1, ShowMessageOptions.TopMost, ShowMessageMode.ApplicationModal);
            }

            // Preload LBT-GH-Python
            Core.Utility.PreLoadLBTPython();
        }

        /// <summary>
        /// Deactivation errors are discarded so they cannot interrupt application shutdown.
        /// </summary>
        private void RhinoApp_Closing(object sender, EventArgs e)
        {
            try
            {
                Key.DeactivateLicense(false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Redraws every view of the newly active view's document, so plug-in overlays appear in a
        /// view as soon as it becomes active.
        /// </summary>
        private void RhinoView_SetActive(object sender, ViewEventArgs e)
        {
            e.View.Document.Views.Redraw();
        }

        /// <summary>
        /// Skips drawing while a command prep is valid, that is, between BeginCommand and the
        /// ClearUp in EndCommand, and when no viewport is supplied; the editing flag is passed so
        /// the renderer can draw edit-mode state.
        /// </summary>
        private void DisplayPipeline_PreDrawTransparentObjects(object sender, DrawEventArgs e)
        {
            if (_eventPrep.IsValid) return;
            if (e is null || e.Viewport is null) return;
            Core.Render.GlobalRenderer.Instance.DrawSolidObjects(e, IsEditingMode);
        }

        /// <summary>
        /// Same mid-command and null-viewport guards as the pre-draw handler; after the transparent
        /// objects it draws the screen legend of each visible analytical mesh.
        /// </summary>
        private void DisplayPipeline_PostDrawObjects(object sender, DrawEventArgs e)
        {
            if (_eventPrep.IsValid) return;
            if (e is null || e.Viewport is null) return;

            Core.Render.GlobalRenderer.Instance.DrawTransparentObjects(e, IsEditingMode);

            var meshObjedts = Core.ModelEntity.CurrentModel.AnalyticalMeshObjects;
            foreach (var meshObj in meshObjedts)
            {
                if (meshObj.Visible)
                {
                    // Meshes with no data or no legend are skipped by the null-conditional chain
                    // rather than throwing.
                    meshObj?.Data?.LegendScreen?.Draw(e.Display);
                }
            }
        }

        /// <summary>
        /// Static events the UI listens to; they are raised only after the selection handlers have
        /// finished expanding or shrinking the Rhino selection.
        /// </summary>
        public static event EventHandler<Core.Objects.HBObjsEventArgs> EndSelectHBObjects;
        public static event EventHandler<Core.Objects.HBObjsEventArgs> EndDeselectHBObjects;
        public static event EventHandler EndDeselectAllHBObjects;

        ///<summary>Called when the plug-in is being loaded.</summary>
        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            // Registers the main panel under the plug-in icon, then points the Honeybee UI config
            // at Rhino's main window so its dialogs get the same owner, name and icon.
            Rhino.UI.Panels.RegisterPanel(this, typeof(UI.HBMainPanel), "Pollination", Resource.ZaldetecIcon);
            Honeybee.UI.Config.Owner = Rhino.UI.RhinoEtoApp.MainWindow;
            Honeybee.UI.Config.PluginName = "Pollination";
            Honeybee.UI.Config.HoneybeeIcon = Resource.ZaldetecIcon.ToEto();

            return LoadReturnCode.Success;
        }

        /// <summary>
        /// A new document gets a fresh entity table, and the panel view model, if it exists, drops
        /// its bindings to the previous model.
        /// </summary>
        private void RhinoDoc_NewDocument(object sender, DocumentEventArgs e)
        {
            ModelEntityTable.New();
            HBMainPanelViewModel.Instance?.ResetBindingModel();
        }

        /// <summary>
        /// Resets or reopens the model after a file is read; the order matters because ReopenModel
        /// works on the table that was just reset or loaded.
        /// </summary>
        private void RhinoDoc_EndOpenDocument(object sender, DocumentOpenEventArgs e)
        {
            // Don't prepare anything when merging a temporary file
            if (e.Merge && e.FileName.EndsWith(".tmp"))
                return;

            // Counts as a new file only when Rhino is creating rather than opening, the name ends
            // in .3dm in any case, and it is not a merge; for example, importing a.3dm with Merge
            // true keeps the current table.
            var isNewFile = !e.Document.IsOpening && e.Document.IsCreating;
            isNewFile &= e.FileName.ToLower().EndsWith(".3dm");
            isNewFile &= !e.Merge;

            if (isNewFile)
            {
                ModelEntityTable.New();
                HBMainPanelViewModel.Instance?.ResetBindingModel();
            }

            // Every .3dm, merged or not, clears the object renderer cache and has the current
            // model rebuilt from the document's objects.
            if (e.FileName.ToLower().EndsWith(".3dm"))
            {
                Core.Render.ObjectRenderer.Reset();
                var model = Core.ModelEntity.CurrentModel;
                model.ReopenModel(e.Document);
            }

            // The panel data is loaded asynchronously only while the document is still
            // initializing; the returned task is discarded, so its completion is not awaited here.
            if (e.Document.IsInitializing)
            {
                _ = HBMainPanelViewModel.LoadDataAfterFileOpenedAsync();
            }
        }

        /// <summary>
        /// Editing mode is left only for a real save: a name ending in .tmp or an export of
        /// selected objects keeps editing active. For example, saving b.3dm while editing calls
        /// ExitEditing, while writing c.tmp does not.
        /// </summary>
        private void RhinoDoc_BeginSaveDocument(object sender, DocumentSaveEventArgs e)
        {
            var isFinalSave = !e.FileName.EndsWith(".tmp");
            isFinalSave &= !e.ExportSelected;
            if (IsEditingMode && isFinalSave)
                OrphanedObjectMouseCallback.ExitEditing();
        }

        /// <summary>
        /// Closing always leaves editing mode, so no edit session outlives its document.
        /// </summary>
        private void RhinoDoc_CloseDocument(object sender, DocumentEventArgs e)
        {
            if (IsEditingMode)
                OrphanedObjectMouseCallback.ExitEditing();
        }

        /// <summary>
        /// Expands a selection to whole model objects: picking a child selects its top host plus
        /// all of that host's children, unless single-select mode or a sub-object pick is in
        /// effect.
        /// </summary>
        private void RhinoDoc_SelectObjects(object sender, RhinoObjectSelectionEventArgs e)
        {
            if (_eventPrep.IsValid)
                return;

            if (_isSelecting) return;

            if (IsSelectingByManager) return;

            List<RhinoObject> selectedHBobjs = new List<RhinoObject>();

            try
            {
                // GetSelectedObjects(false, false) excludes lights and grips. When Rhino reports
                // selected objects but none count as selected, the pick was of sub-objects, so the
                // whole document is scanned for objects with selected sub-objects instead.
                var alreadySelectedObjs = e.Document.Objects.GetSelectedObjects(false, false).ToList();
                alreadySelectedObjs = (e.RhinoObjects.Length != 0 && alreadySelectedObjs.Count == 0) ?
                    e.Document.Objects.Where(c => c.GetSelectedSubObjects() != null).ToList() : alreadySelectedObjs;

                // Resolves each selected ITopHost to its top object and keeps distinct Honeybee
                // breps; for example, picking two apertures of room R gives just R.
                var topObjs = alreadySelectedObjs.OfType<ITopHost>().Select(c => c.TopObj.Object()).Distinct().OfType<HoneybeeBrepObject>();
                // Nothing of interest was picked, so it returns; the finally block still clears
                // the flags and raises no event because the list is empty.
                if (!topObjs.Any() && !alreadySelectedObjs.OfType<SensorGridObject>().Any() && !alreadySelectedObjs.OfType<ViewObject>().Any())
                    return;
                
                var honeybeeObjs = alreadySelectedObjs.OfType<HoneybeeBrepObject>();

                var gridFaces = alreadySelectedObjs.OfType<SensorGridObject>();
                var viewPoints = alreadySelectedObjs.OfType<ViewObject>();

                selectedHBobjs.AddRange(honeybeeObjs);
                selectedHBobjs.AddRange(gridFaces);
                selectedHBobjs.AddRange(viewPoints);

                // honeybeeObjs is a lazy query, so appending the top hosts here changes what the
                // later id and child queries enumerate.
                honeybeeObjs = honeybeeObjs.Concat(topObjs);
                selectedHBobjs.AddRange(topObjs);

                // In single-select mode the collected objects are still reported by the finally
                // block, but the Rhino selection is not widened.
                if (Core.Setting.ObjectSelectMode == Core.Setting.SelectMode.Single)
                    return;

                // When the first room has selected sub-objects the user picked a face or edge, and
                // widening to the whole room would replace that sub-object pick, so it stops.
                var firstRoom = honeybeeObjs.FirstOrDefault();
                if (firstRoom is not null)
                    if (firstRoom.GetSelectedSubObjects() != null) return;

                var ids = honeybeeObjs.Select(c => c.Id).Distinct();
                var childrenObjRefs = honeybeeObjs.SelectMany(c => c.ChildObjects).Distinct();
                RhinoDoc doc = e.Document;
                // Set just before the two Select calls, whose own SelectObjects events then return
                // at the _isSelecting check instead of recursing.
                _isSelecting = true;
                doc.Objects.Select(ids, true);
                doc.Objects.Select(childrenObjRefs, true);
            }
            finally
            {
                // Runs on every path past the three early guards, including the early return above
                // and single mode; both flags are cleared before the event is raised.
                _isSelecting = false;
                IsSelectingByManager = false;
                if (selectedHBobjs.Any())
                    EndSelectHBObjects?.Invoke(sender, new Core.Objects.HBObjsEventArgs(selectedHBobjs));
            }
        }

        /// <summary>
        /// Mirror of the select handler: deselecting any child deselects its top host and all
        /// children, and it does nothing in single-select mode.
        /// </summary>
        private void RhinoDoc_DeselectObjects(object sender, RhinoObjectSelectionEventArgs e)
        {
            if (_eventPrep.IsValid)
                return;

            if (_isDeselecting) return;

            if (Core.Setting.ObjectSelectMode == Core.Setting.SelectMode.Single)
                return;

            // A selection event arriving here is not a deselection and is ignored.
            if (e.Selected)
                return;

            var alreadyDeselectedObjs = e.RhinoObjects;

            var deSelectedHBobjs = new List<RhinoObject>();

            // Deselected children are mapped to their distinct top Honeybee hosts, just as in the
            // select handler.
            var honeybeeObjs = alreadyDeselectedObjs.OfType<ITopHost>().Select(c => c.TopObj.Object()).Distinct().OfType<HoneybeeBrepObject>();
            var gridFaces = alreadyDeselectedObjs.OfType<SensorGridObject>();
            var viewPoints = alreadyDeselectedObjs.OfType<ViewObject>();

            deSelectedHBobjs.AddRange(honeybeeObjs);
            deSelectedHBobjs.AddRange(gridFaces);
            deSelectedHBobjs.AddRange(viewPoints);

            if (!deSelectedHBobjs.Any())
                return;

            // Only a room is checked for a sub-object selection; if one is present, deselecting
            // the whole room would undo a partial pick, so it stops.
            var firstRoom = honeybeeObjs.FirstOrDefault() as RoomObject;
            if (firstRoom is not null)
                if (firstRoom.GetSelectedSubObjects() != null) return;

            try
            {
                var ids = honeybeeObjs.Select(c => c.Id);
                var childrenObjRefs = honeybeeObjs.SelectMany(c => c.ChildObjects);
                RhinoDoc doc = e.Document;
                // Guards the nested DeselectObjects events raised by the two calls below; the
                // finally block clears the flag even if Select throws.
                _isDeselecting = true;
                doc.Objects.Select(ids, false);
                doc.Objects.Select(childrenObjRefs, false);
            }
            finally
            {
                _isDeselecting = false;
            }

            // The event carries only the top hosts, not the sensor grids or views collected above,
            // and is raised only when the earlier list was non-empty.
            EndDeselectHBObjects?.Invoke(sender, new Core.Objects.HBObjsEventArgs(honeybeeObjs));
        }

        /// <summary>
        /// Deselect-all only forwards a notification with null event args; it skips while a prep is
        /// valid, during a nested deselect and in single-select mode.
        /// </summary>
        private void RhinoDoc_DeselectAllObjects(object sender, RhinoDeselectAllObjectsEventArgs e)
        {
            if (_eventPrep.IsValid)
                return;

            if (_isDeselecting) return;

            if (Core.Setting.ObjectSelectMode == Core.Setting.SelectMode.Single)
                return;

            EndDeselectAllHBObjects?.Invoke(sender, null);
        }

        protected override bool ShouldCallWriteDocument(FileWriteOptions options)
        {
            // Don't serialize EventTable when
            // 1. Geometry only (Export)
            // 2. Export selected
            return !options.WriteGeometryOnly && !options.WriteSelectedObjectsOnly;
        }

        /// <summary>
        /// Only chunk version 1.0 is understood; any other version is skipped without reading, so
        /// the current table is kept.
        /// </summary>
        protected override void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options)
        {
            // Check if 3dmChunk version is supported...
            archive.Read3dmChunkVersion(out int major, out int minor);

            if (major == 1 && minor == 0)
            {
                // The table is read into a temporary instance first, so an import, which must not
                // replace the live table, still consumes the chunk.
                ModelEntityTable modelEntityTable = new ModelEntityTable();
                modelEntityTable.ReadDocument(archive);
                if (!options.ImportMode && !options.ImportReferenceMode) // replace table unless Importing or Importing as reference
                {
                    // Clear runs before the copy so entries from the previous file cannot survive;
                    // for example, a file with entries A and B leaves exactly A and B.
                    ModelEntityTable.Clear();
                    foreach (var kv in modelEntityTable)
                    {
                        ModelEntityTable.Add(kv.Key, kv.Value);
                    }

                    // Do not raise any event related on ModelEntityTable
                }
            }
        }

        /// <summary>
        /// Writes version 1.0 first because ReadDocument accepts only a chunk tagged 1.0; changing
        /// one side without the other makes saved tables unreadable.
        /// </summary>
        protected override void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options)
        {
            // Write plug-in 3dm file version
            archive.Write3dmChunkVersion(1, 0);
            ModelEntityTable.WriteDocument(archive);
        }

        #region TakingOver Transformation

        /// <summary>
        /// Undo and redo actions are stored on Core.ModelEntity by model updates;
        /// Command_EndCommand invokes one after a successful Undo or Redo and clears both on every
        /// path through its undo/redo block.
        /// </summary>
        static Action _awaitingUndoAction => Core.ModelEntity.AwaitingUndoAction;
        static void ClearAwaitingUndoAction() => Core.ModelEntity.AwaitingUndoAction = null;

        static Action _awaitingRedoAction => Core.ModelEntity.AwaitingRedoAction;
        static void ClearAwaitingRedoAction() => Core.ModelEntity.AwaitingRedoAction = null;

        // https://developer.rhino3d.com/api/RhinoCommon/html/T_Rhino_Commands_Command.htm

        // Important note:
        // When handling selection and transform events from Rhino, we care about what the users do, not the result of running command
        // So all event message should be started/ended between BeginCommand and EndCommand
        // Then we start to handle HoneybeeObjects
        private static uint end_runtime_number;
        /// <summary>
        /// Command begin/end bracket the object events; the five document events between them only
        /// record into _eventPrep and take no action themselves.
        /// </summary>
        private void HookRhinoEvents()
        {
            Command.BeginCommand += Command_BeginCommand;
            Command.EndCommand += Command_EndCommand;
            
            RhinoDoc.BeforeTransformObjects += RhinoDoc_BeforeTransformObjects;
            RhinoDoc.DeleteRhinoObject += RhinoDoc_DeleteRhinoObject;
            RhinoDoc.UndeleteRhinoObject += RhinoDoc_UndeleteRhinoObject;
            RhinoDoc.ReplaceRhinoObject += RhinoDoc_ReplaceRhinoObject;
            RhinoDoc.AddRhinoObject += RhinoDoc_AddRhinoObject;
        }

        /// <summary>
        /// Replaces the prep with a parameterless one. Handlers that replace objects call it after
        /// reading what they need from the prep, so the Replace and Add events they raise reach the
        /// fresh prep rather than the command's log.
        /// </summary>
        private void ClearUp()
        {
            PrintDebugMessage("Cleaned up =============");
            _eventPrep = new RhinoEventPrep();
        }

        /// <summary>
        /// New objects are logged only during a tracked command that is not a whole-object
        /// transform; which list they join depends on the command kind, checked in the order below.
        /// </summary>
        private void RhinoDoc_AddRhinoObject(object sender, RhinoObjectEventArgs e)
        {
            PrintDebugMessage($"_________AddRhino_________{e.ObjectId}");

            if (!_eventPrep.IsValid)
                return;

            if (_eventPrep.IsTransform)
                return;

            // A tracked command other than the plug-in's own add command only flags that something
            // new was added; the objects themselves are fetched later by serial range.
            if (_eventPrep.IsZaldetecCommand && !_eventPrep.IsZaldetecAddCommand)
            {
                // put it in added objs
                _eventPrep.AddNewAddedObj();
            }
            else if (_eventPrep.IsExplodeCommand)
            {
                // room is the fisrt to be deleted
                // if this object is the first object which be deleted in a explode
                // command, it must be not HBObj
                if (_eventPrep.IsCurrentExplodingRoom)
                {
                    // During an explode, objects added while the current exploding room flag is
                    // set are logged as deleted.
                    _eventPrep.AddDeletedObj(e.TheObject);
                }
            }
            else if (_eventPrep.IsCopyCommand)
            {
                // put it in added objs
                _eventPrep.AddCopyCommandTransformedObjs(e.TheObject);
            }
            else if (_eventPrep.IsMirrorCommand)
            {
                _eventPrep.AddMirrorredObjs(e.TheObject);
            }
        }

        /// <summary>
        /// Replacement handler: always carries attributes across, then logs the old or new object
        /// according to the running command.
        /// </summary>
        private void RhinoDoc_ReplaceRhinoObject(object sender, RhinoReplaceObjectEventArgs e)
        {
            PrintDebugMessage($"_________ReplaceRhino_________");
            // Runs before any guard, so every replacement, even outside tracked commands, keeps
            // the old object's layer, name and other attributes.
            e.NewRhinoObject.Attributes = e.OldRhinoObject.Attributes.Duplicate();

            if (!_eventPrep.IsValid)
                return;

            if (_eventPrep.IsTransform)
                return;

            // Move with selected sub-objects is an element drag, so the old Honeybee object is
            // logged; without sub-objects it is a whole-object move, and IsTransform makes the
            // other logging handlers ignore the rest of the command.
            if (_eventPrep.IsMoveCommand)
            {
                var subObjs = e.OldRhinoObject.GetSelectedSubObjects();
                if (subObjs != null && subObjs.Any())
                {
                    if (!(e.NewRhinoObject is BrepObject newObj)) return;
                    if (!(e.OldRhinoObject is HoneybeeBrepObject oldObj)) return;
                    _eventPrep.AddDragMovedElemObj(oldObj);
                }
                else
                {
                    _eventPrep.IsTransform = true;
                }
            }
            else if (_eventPrep.IsMoveElemCommand)
            {
                if (!(e.NewRhinoObject is BrepObject newObj)) return;
                if (!(e.OldRhinoObject is HoneybeeBrepObject oldObj)) return;
                _eventPrep.AddMovedElemObj(oldObj);
            }
            else if (_eventPrep.IsDragCommand)
            {
                if (!(e.NewRhinoObject is BrepObject newObj)) return;
                if (!(e.OldRhinoObject is HoneybeeBrepObject oldObj)) return;
                _eventPrep.AddDragMovedElemObj(oldObj);
            }
            else if (_eventPrep.IsGumballTransformCommand)
            {
                if (!(e.NewRhinoObject is BrepObject newObj)) return;
                if (!(e.OldRhinoObject is HoneybeeBrepObject oldObj)) return;
                _eventPrep.AddDragMovedElemObj(oldObj);
            }
            else if (_eventPrep.IsMergeFaceCommand == true && e.OldRhinoObject is HoneybeeBrepObject mfroomObj)
            {
                _eventPrep.AddObjBeforeMergeFace(mfroomObj);
            }
            else if (_eventPrep.IsMergeAllCoplanarFacesCommand && e.OldRhinoObject is HoneybeeBrepObject mafroomObj)
            {
                _eventPrep.AddObjBeforeMergeFace(mafroomObj);
            }
            else if (_eventPrep.IsFlipCommand || _eventPrep.IsDirCommand)
            {
                if (!(e.NewRhinoObject is BrepObject newObj)) return;
                if (!(e.OldRhinoObject is HoneybeeBrepObject oldObj)) return;
                _eventPrep.AddFlipedObj(newObj);
            }
            else if (_eventPrep.IsCapCommand)
            {
                if (!(e.NewRhinoObject is BrepObject newObj)) return;
                if (!(e.OldRhinoObject is RoomObject roomObj)) return;
                _eventPrep.AddCappedObj(roomObj);
            }
            else if (_eventPrep.IsTrimCommand || _eventPrep.IsUntrimCommand)
            {
                if (!(e.NewRhinoObject is BrepObject newObj)) return;
                if (!(e.OldRhinoObject is HoneybeeBrepObject roomObj)) return;
                _eventPrep.AddTrimUntrimmedObj(roomObj, newObj);
            }
        }

        /// <summary>
        /// Undeleted Honeybee breps are logged so EndCommand can refresh their host meshes and
        /// model entries.
        /// </summary>
        private void RhinoDoc_UndeleteRhinoObject(object sender, RhinoObjectEventArgs e)
        {
            PrintDebugMessage($"_________UndeleteRhinoObject_________");

            if (!_eventPrep.IsValid)
                return;

            // When using trim/untrim, a new added object is created when a old one is deleted
            // We can use this to track the trimmed objects
            if (_eventPrep.IsTrimCommand || _eventPrep.IsUntrimCommand)
                return;

            // Only Honeybee breps are kept; other undeleted objects, such as sensor grids or
            // views, are not logged here.
            if (e.TheObject is HoneybeeBrepObject)
            {
                _eventPrep.AddUndeletedObj(e.TheObject);
            }
        }

        /// <summary>
        /// Deletions are logged per command: delete and cut keep every object, explode keeps the
        /// exploded ones in their own list, and join keeps only the Honeybee breps it consumed.
        /// </summary>
        private void RhinoDoc_DeleteRhinoObject(object sender, RhinoObjectEventArgs e)
        {
            PrintDebugMessage($"_________DeleteRhinoObject_________");

            if (!_eventPrep.IsValid)
                return;

            if (_eventPrep.IsTransform)
                return;

            if (_eventPrep.IsDeleteCommand || _eventPrep.IsCutCommand)
            {
                _eventPrep.AddDeletedObj(e.TheObject);
            }
            else if (_eventPrep.IsExplodeCommand)
            {
                _eventPrep.AddExplodeObj(e.TheObject);
            }
            else if (_eventPrep.IsJoinCommand)
            {
                if (e.TheObject is HoneybeeBrepObject)
                {
                    _eventPrep.AddDeletedObj(e.TheObject);
                }
            }

        }

        /// <summary>
        /// Decides, before Rhino applies a transform, whether the move is a copy, a mirror, an
        /// Alt-duplication, a plain drag or a tracked transform.
        /// </summary>
        private void RhinoDoc_BeforeTransformObjects(object sender, RhinoTransformObjectsEventArgs e)
        {
            PrintDebugMessage($"_________BeforeTransform_________");

            if (!_eventPrep.IsValid)
                return;

            // Only the eight listed commands are handled; any other transforming command is
            // ignored here.
            bool skipCommand = !(_eventPrep.IsDragCommand || _eventPrep.IsScaleCommand
                || _eventPrep.IsMoveCommand || _eventPrep.IsRotateCommand
                || _eventPrep.IsMoveElemCommand || _eventPrep.IsGumballTransformCommand || _eventPrep.IsCopyCommand
                || _eventPrep.IsMirrorCommand);
            if (skipCommand)
                return;

            // someone copy it
            // It's not a drag command
            if (e.ObjectsWillBeCopied && _eventPrep.IsCopyCommand)
            {
                _eventPrep.AddCopyCommandTransform(e.Objects, e.Transform);

            }
            else if (_eventPrep.IsMirrorCommand)
            {
                _eventPrep.AddMirrorObj(e.Objects, e.Transform);
            }
            else if (e.ObjectsWillBeCopied)
            {
                _eventPrep.SetDragAltDuplication(e.Transform);
                // Alt-duplication always turns transform take-over on, even for Drag, where
                // BeginCommand had turned it off.
                Core.ModelEntity.IsTakingOverTransform = true;
            }
            else if (_eventPrep.IsDragCommand)
            {
                // A plain drag only sets IsTransform; the moved objects are collected at
                // EndCommand from the serial range.
                _eventPrep.IsTransform = true;
            }
            else
            {
                // Get all selected HBObjets
                var hbObjs = e.Objects.OfType<HoneybeeBrepObject>();
                // Remaining commands record the selected Honeybee breps with the transform, which
                // CheckTransformedObjs later applies to their hosts and children.
                _eventPrep.AddTransformObj(hbObjs, e.Transform);
            }
        }

        /// <summary>
        /// Starts a command log; only Isolate and the commands accepted by
        /// CheckIfCommandZaldetecCares get a new prep, while others leave the current one in place.
        /// </summary>
        private void Command_BeginCommand(object sender, CommandEventArgs e)
        {
            PrintDebugMessage("_________BeginCommand: " + e.CommandEnglishName + "_________");

            if (e.CommandEnglishName == "Isolate")
            {
                // Isolate gets a prep without the CheckIfCommandZaldetecCares filter. While any
                // prep is valid, the draw and selection handlers return early. EndCommand then
                // stops at the IsCommandZaldetecCares check and only resets the prep.
                _eventPrep = new RhinoEventPrep(e, RhinoObject.NextRuntimeSerialNumber);
                return;
            }
            
            if (!RhinoEventPrep.CheckIfCommandZaldetecCares(e))
                return;

            // record the minimium serial number
            _eventPrep = new RhinoEventPrep(e, RhinoObject.NextRuntimeSerialNumber);
            // Plug-in take-over of transforms is on for every tracked command except Drag, which
            // Rhino performs itself; the outer finally in EndCommand turns it off.
            Core.ModelEntity.IsTakingOverTransform = !_eventPrep.IsDragCommand;

            if (_eventPrep.IsPasteCommand)
            {
                // Paste is handled as a duplication so that pasted Honeybee objects are rebuilt
                // like copies.
                _eventPrep.SetPasteDuplication();
            }
        }

        /// <summary>
        /// Applies the logged effects of a finished command to the model; the outer finally resets
        /// take-over, clears the prep and redraws on every path.
        /// </summary>
        private void Command_EndCommand(object sender, CommandEventArgs e)
        {
            PrintDebugMessage("_________EndCommand_________");

            try
            {
                // Cancelled or failed commands change nothing in the model, but the outer finally
                // still runs its reset.
                if (e.CommandResult != Result.Success)
                    return;

                try
                {
                    // A pending undo or redo action replaces all other handling for this command.
                    // The finally block clears the undo and redo actions on every path, including
                    // when neither ran.
                    if (_eventPrep.IsUndoCommand && _awaitingUndoAction is not null)
                    {
                        _awaitingUndoAction?.Invoke();
                        return;
                    }
                    else if (_eventPrep.IsRedoCommand && _awaitingRedoAction is not null)
                    {
                        _awaitingRedoAction?.Invoke();
                        return;
                    }
                }
                finally
                {
                    ClearAwaitingUndoAction();
                    ClearAwaitingRedoAction();
                }

                // Commands without a valid prep stop here, which includes every command that
                // BeginCommand skipped.
                if (!_eventPrep.IsValid)
                    return;

                // compare the runtime serial number before and after command
                uint next_runtime_number = RhinoObject.NextRuntimeSerialNumber;
                // Validate compares the logged start serial with the current one; the prep is also
                // rejected when the command is outside the filter, which is how an Isolate prep
                // ends up ignored here.
                bool invalid = !_eventPrep.Validate(next_runtime_number);
                invalid |= !_eventPrep.IsCommandZaldetecCares;
                if (invalid)
                    return;

                // Objects created or replaced during the command, found between the recorded start
                // serial and the current serial.
                var objects = _eventPrep.GetAddedOrUpdatedObjs(e.Document, next_runtime_number);

                if (_eventPrep.IsTransform)
                {
                    // Handle the transformation for honeybee objects
                    PrintDebugMessage("EndCommand: IsTransform..");
                    var transObjs = objects;
                    // Whole-object transforms first update the model with the new objects; the
                    // extra work depends on the selection mode and command.
                    Core.ModelEntity.CurrentModel.Transformed(transObjs);

                    
                    if (Core.Setting.IsSingleSelectionMode)
                    {
                        // In single-select mode each distinct top host redraws its meshes once:
                        // grouping by ObjectId keeps one entry per host even when several of its
                        // children moved.
                        var topObjs = transObjs.OfType<HoneybeeBrepObject>().Select(c => c.TopObj).GroupBy(c => c.ObjectId).Select(c => c.FirstOrDefault().Object()).OfType<HoneybeeBrepObject>();
                        foreach (var item in topObjs)
                        {
                            item?.RedrawMeshes();
                        }
                        return;
                    }

                    if (_eventPrep.IsDragCommand)
                    {
                        // we don't check it and it needs to refresh rendering after transformation
                        return;
                    }

                    // Update opening, shading, context, sensor mesh, view
                    transObjs = _eventPrep.GetTransformedObjs(next_runtime_number);
                    CheckTransformedObjs(transObjs);
                    return;
                }

                // Handle editted honeybee objects
                end_runtime_number = next_runtime_number;
                var doc = e.Document;

                // Collects objects that failed validation; after the dispatch they are labelled in
                // the document and listed in a text dialog.
                var invalidObjs = new List<InValidHBObj>();
                var newSelecedObjs = new List<ObjRef>();

                try
                {
                    // Only the first matching branch runs. The plug-in's own add command is
                    // excluded here because it registers its objects itself.
                    if (_eventPrep.IsAdd && !_eventPrep.IsZaldetecAddCommand)
                    {
                        // new object
                        PrintDebugMessage($"EndCommand: {objects.Count} added..");
                        Core.ModelEntity.OnEndAddingObjects(new Core.Objects.HBObjsEventArgs(objects));
                    }
                    else if (_eventPrep.IsDuplicate && _eventPrep.IsCopyCommand)
                    {
                        //// copy objects
                        var copiedGps = _eventPrep.GetCopyCommandObjs();
                        var tobeAdds = HandleRhinoObjectDuplication(e.Document, copiedGps);

                        PrintDebugMessage($"EndCommand: {tobeAdds.Count} copied..");
                        newSelecedObjs = tobeAdds;
                    }
                    else if (_eventPrep.IsMirrorCommand)
                    {
                        //// copy objects
                        var mirrroGps = _eventPrep.GetMirrorObjs();
                        var tobeAdds = HandleRhinoObjectDuplication(e.Document, mirrroGps);

                        PrintDebugMessage($"EndCommand: {tobeAdds.Count} copied..");
                        newSelecedObjs = tobeAdds;
                    }
                    else if (_eventPrep.IsDuplicate && !_eventPrep.IsCopyCommand)
                    {
                        // new object / Alt + drag
                        var tobeAddsDrag = HandleRhinoObjectDuplication(e.Document, objects, _eventPrep.CopiedWithTransfrom);

                        PrintDebugMessage($"EndCommand: {tobeAddsDrag.Count} copied..");
                        newSelecedObjs = tobeAddsDrag;
                    }
                    else if (_eventPrep.IsDelete)
                    {
                        // delete objects
                        // reload all objects including children objects
                        // since the first object maybe one of them including openings
                        var tobeDeletedObjs = _eventPrep.GetDeletedObjs(end_runtime_number);
                        PrintDebugMessage($"EndCommand: {tobeDeletedObjs.Count} deleted..");
                        HandleDeltedObjs(doc, tobeDeletedObjs);
                    }
                    else if (_eventPrep.IsUndelete)
                    {
                        // undelete objects
                        var tobeUndeletedObjs = _eventPrep.GetUndeletedObjs(end_runtime_number);
                        PrintDebugMessage($"EndCommand: {tobeUndeletedObjs.Count} undeleted..");
                        HandleUndeltedObjs(doc, tobeUndeletedObjs);
                    }
                    else if (_eventPrep.IsExplodeCommand)
                    {
                        // The returned exploded faces and their children become the new selection.
                        var newExploded = HandleExplodeRooms(doc, end_runtime_number);
                        newSelecedObjs.AddRange(newExploded);
                    }
                    else if (_eventPrep.IsJoinCommand)
                    {
                        // Only Honeybee breps consumed by the join are passed on; the new joined
                        // breps come from the serial range.
                        var objsBeforeJoined = _eventPrep.GetDeletedObjs(end_runtime_number).OfType<HoneybeeBrepObject>();
                        var newJoinedRooms = HandleJoinedRoom(doc, objects, objsBeforeJoined);
                        newSelecedObjs.AddRange(newJoinedRooms);
                    }
                    else if (_eventPrep.IsSplitFaceCommand)
                    {
                        var splitedObjs = objects.OfType<BrepObject>().ToList();
                        try
                        {
                            // A split whose result fails validation throws InValidHBObj, which is
                            // kept for the dialog instead of aborting the command.
                            var newObjs = HandleSplitRoomFace(doc, splitedObjs);
                            newSelecedObjs = newObjs;
                        }
                        catch (InValidHBObj err)
                        {
                            invalidObjs.Add(err);
                        }
                    }
                    else if (_eventPrep.IsMergeFaceCommand == true || _eventPrep.IsMergeAllCoplanarFacesCommand)
                    {
                        var oldRooms = _eventPrep.GetObjsBeforeMergeFace(end_runtime_number).OfType<RoomObject>();
                        var faceMergedObjs = objects.OfType<BrepObject>();
                        // With no old rooms logged there is nothing to merge; the inner finally
                        // still runs, so the selection ends up cleared.
                        if (!oldRooms.Any())
                            return;

                        try
                        {
                            var mergeResults = HandleMergedFacesRoom(doc, oldRooms, faceMergedObjs);
                            newSelecedObjs = mergeResults;
                        }
                        catch (InValidHBObj err)
                        {
                            invalidObjs.Add(err);
                        }
                    }
                    else if (_eventPrep.IsMoveElemCommand)
                    {
                        var olds = _eventPrep.GetMovedElemObjs(end_runtime_number);
                        var news = objects.OfType<BrepObject>().ToList();
                        // ClearUp runs after reading the prep but before the handler replaces
                        // objects, so those replacements are not logged into this command's prep.
                        ClearUp();
                        newSelecedObjs = HandleMoveElem(doc, olds, news, out invalidObjs);
                    }
                    else if (_eventPrep.IsDragMoveElem)
                    {
                        var news = objects.OfType<BrepObject>();
                        var olds = _eventPrep.GetDragMovedElemObjs(end_runtime_number);
                        ClearUp();
                        newSelecedObjs = HandleDragMoveElem(doc, olds, news, out invalidObjs);
                    }
                    else if (_eventPrep.IsFlipCommand || _eventPrep.IsDirCommand)
                    {
                        var flipedObjs = _eventPrep.GetFlipedObjs(end_runtime_number);
                        ClearUp();
                        newSelecedObjs = HandleFlippedRhinoObject(doc, flipedObjs);
                    }
                    else if (_eventPrep.IsCapCommand)
                    {
                        var capObjs = objects.OfType<BrepObject>();
                        var oldObjs = _eventPrep.GetCappedObjs(end_runtime_number);
                        ClearUp();
                        newSelecedObjs = HandleCappedRhinoObject(doc, oldObjs, capObjs);
                    }
                    else if (_eventPrep.IsTrimCommand || _eventPrep.IsUntrimCommand)
                    {
                        var trmDic = _eventPrep.GetTrimUntrimmedObjs(end_runtime_number);
                        ClearUp();
                        newSelecedObjs = HandleTrimUntrimmedRhinoObject(doc, trmDic);
                    }
                }
                finally
                {
                    // select all the current hbObjects
                    doc.Objects.UnselectAll();
                    // The selection is replaced with the handler's results; branches that return
                    // nothing, such as add, delete and undelete, leave nothing selected.
                    doc.Objects.Select(newSelecedObjs, true);

                    if (invalidObjs.Any())
                    {
                        // Invalid objects are marked in the document first, then every error
                        // message is joined with newlines into one dialog.
                        Core.Utility.LabelInValid(doc, invalidObjs);

                        var errMessages = invalidObjs.Select(c => c.FormatedErrorMessage);
                        String message = String.Join(System.Environment.NewLine, errMessages);
                        Rhino.UI.Dialogs.ShowTextDialog(message, "Pollination");
                    }
                }
            }
            finally
            {
                Core.ModelEntity.IsTakingOverTransform = false;
                ClearUp();
                // Runs even for failed commands and early returns, so the next command always
                // starts with take-over off and a fresh prep.
                e.Document.Views.Redraw();
            }
        }

        private void PrintDebugMessage(String message)
        {
        }

        /// <summary>
        /// Each top host is refreshed once, however many of its children are in the list: objects
        /// are grouped by top host id, then each host redraws its meshes and is told a child
        /// changed.
        /// </summary>
        private void RecreateTopHostRenderMesh(List<RhinoObject> objs)
        {
            var groupedObjs = objs.OfType<HoneybeeBrepObject>().GroupBy(c => c.TopObj.ObjectId);
            var topObjs = groupedObjs.Select(c => c.FirstOrDefault().TopObj.Object()).OfType<HostBrepObject>();
            foreach (var item in topObjs)
            {
                ((HoneybeeBrepObject)item)?.RedrawMeshes();
                item?.ChildObjectUpdated();
            }
        }

        /// <summary>
        /// Splits deleted objects into those removed from the model (top hosts and non-brep
        /// Honeybee objects) and top hosts to rebuild because one of their children was deleted.
        /// </summary>
        private void HandleDeltedObjs(RhinoDoc doc, List<RhinoObject> deletedObjs)
        {
            var hbObjs = deletedObjs.Where(c => Core.EntityHelper.IsHBObj(c));

            List<RhinoObject> tobeDelete = new List<RhinoObject>();
            List<RhinoObject> tobeUpdate = new List<RhinoObject>();
            foreach (var item in hbObjs)
            {
                if (item is HoneybeeBrepObject brepObj)
                {
                    if (brepObj.IsTopHost)
                        tobeDelete.Add(item);
                    else
                        tobeUpdate.Add(brepObj.TopObj.Object());
                }
                else
                {
                    tobeDelete.Add(item);
                }
            }

            // Duplicates are removed and null hosts dropped, since a host that no longer exists
            // resolves to null. For example, deleting two apertures of room R gives tobeUpdate =
            // [R].
            tobeDelete = tobeDelete.Distinct().Where(c => c != null).ToList();
            tobeUpdate = tobeUpdate.Distinct().Where(c => c != null).ToList();

            // When any child was deleted the model updates the affected hosts; otherwise it
            // deletes the top-level objects. Both calls get a pair of actions that change the
            // model and rebuild host meshes.
            if (tobeUpdate.Any())
            {
                // top-level deletation
                Action undoDelete = new Action(() =>
                {
                    Core.ModelEntity.CurrentModel.Delete(tobeDelete);
                    RecreateTopHostRenderMesh(tobeUpdate);
                });

                Action undoUpdate = new Action(() =>
                {
                    Core.ModelEntity.CurrentModel.Add(tobeDelete);
                    RecreateTopHostRenderMesh(tobeUpdate);
                });

                Core.ModelEntity.CurrentModel.Update(doc, tobeUpdate, undoDelete, undoUpdate);

            }
            else
            {
                Action undoDelete = new Action(() =>
                {
                    Core.ModelEntity.CurrentModel.Update(tobeUpdate);
                    RecreateTopHostRenderMesh(tobeUpdate);
                });

                Action undoUpdate = new Action(() =>
                {
                    Core.ModelEntity.CurrentModel.Update(tobeUpdate);
                    RecreateTopHostRenderMesh(tobeUpdate);
                });


                Core.ModelEntity.CurrentModel.Delete(doc, tobeDelete, undoDelete, undoUpdate);
            }
        }

        /// <summary>
        /// Undeleted objects first have their host meshes rebuilt, then are passed to the model as
        /// transformed objects.
        /// </summary>
        private void HandleUndeltedObjs(RhinoDoc doc, List<RhinoObject> undeletedObjs)
        {
            RecreateTopHostRenderMesh(undeletedObjs);
            Core.ModelEntity.CurrentModel.Transformed(undeletedObjs);
        }

        /// <summary>
        /// Propagates a transform from the moved objects to their hosts and to the children that
        /// were not moved themselves.
        /// </summary>
        private void CheckTransformedObjs(List<RhinoObject> objects)
        {
            var transObjs = objects;
            var movedIds = transObjs.Select(c => c.Id);
            // The single transform recorded by BeforeTransform is applied to every host collected
            // below.
            var xform = _eventPrep.Transfrom;

            // check all objects
            // collect top-level objects
            var hostObjs = new List<HostBrepObject>();
            foreach (var item in transObjs)
            {
                if (item is RoomObject roomObj)
                {
                    hostObjs.Add(roomObj);
                    continue;
                }

                if (item is OrphanedFaceObject faceObj)
                {
                    hostObjs.Add(faceObj);
                    continue;
                }

                // Apertures and doors move their direct host; with no host they stand for
                // themselves. Shades are used only when a top or direct host resolves, and other
                // types add nothing.
                if (item is ApertureObject aptObj)
                {
                    var top = aptObj.Data.DirectHostRef?.Object() as HostBrepObject;
                    top = top ?? aptObj;
                    hostObjs.Add(top);
                    continue;
                }

                if (item is DoorObject doorObj)
                {
                    var top = doorObj.Data.DirectHostRef?.Object() as HostBrepObject;
                    top = top ?? doorObj;
                    hostObjs.Add(top);
                    continue;
                }

                if (item is ShadeObject shadeObj)
                {
                    var hostRef = shadeObj.Data.TopHostRef ?? shadeObj.Data.DirectHostRef;
                    var host = hostRef?.Object() as HostBrepObject;
                    if (host != null)
                    {
                        hostObjs.Add(host);
                        continue;
                    }
                }
            }

            hostObjs = hostObjs.Distinct().ToList();
            foreach (var item in hostObjs)
            {
                // Trace: moving aperture A of room R gives movedIds {A}, host R, children without
                // A, and the flag true because R's id is not among the moved ids, so
                // R.Transform(xform, true, others).
                var children = item.ChildObjects.Where(c => !movedIds.Contains(c.ObjectId)).ToList();
                var isHostMoved = !movedIds.Contains(item.Id);
                item.Transform(xform, isHostMoved, children);
            }
        }

        /// <summary>
        /// Rebuilds copies from Copy or Mirror groups, each with its own transform, inside one undo
        /// record, and returns references to select.
        /// </summary>
        private List<ObjRef> HandleRhinoObjectDuplication(RhinoDoc doc,
            List<(RhinoObject[] orgGeometry, List<RhinoObject> duplicated, Transform transform)> copiedGps)
        {
            // Cleared first so the replacements and additions below are not logged into the
            // finished command's prep.
            ClearUp();

            var newSelecedObjs = new List<ObjRef>();
            if (copiedGps.Count == 0)
                return newSelecedObjs;
            try
            {
                // In editing mode only the first group's copies are attached to the object being
                // edited, and nothing is returned for selection.
                if (IsEditingMode)
                {
                    CheckCopiedObjsInEditingMode(doc, copiedGps.FirstOrDefault().duplicated);
                    return newSelecedObjs;
                }

                var copiedObjs = new List<RhinoObject>();
                var copiedChildObjs = new List<HoneybeeBrepObject>();

                // we only need to check them when one undo redo is triggered
                // no need to check before undo/redo
                // what we need here is to prepare the command if the check is failed
                var undoRecordSN = doc.BeginUndoRecord("Copy HBObjs");

                foreach (var objGps in copiedGps)
                {
                    var orgObjs = objGps.duplicated;
                    var transform = objGps.transform;
                    var newObjs = CheckCopiedObjs(doc, orgObjs, transform, out var childOjs);
                    copiedObjs.AddRange(newObjs);
                    copiedChildObjs.AddRange(childOjs);
                }

                // Recreated child objects are added to the document before the model Add, so the
                // new hosts' references to them resolve.
                foreach (var copy in copiedChildObjs)
                {
                    doc.Objects.AddRhinoObject(copy);
                }

                // since we are following rhino undo/redo command
                // there is no need to addmore actions to Undo record
                var newObjRefs = Core.ModelEntity.CurrentModel.Add(doc, copiedObjs);
                if (undoRecordSN != 0) doc.EndUndoRecord(undoRecordSN);

                newSelecedObjs.AddRange(newObjRefs);
                newSelecedObjs.AddRange(copiedChildObjs.Select(c => new ObjRef(c)));
                return newSelecedObjs;
            }
            catch (Exception ex)
            {
                // Any failure shows one message and returns the list as it stands, which is still
                // empty because the additions happen only at the end.
                Rhino.UI.Dialogs.ShowMessage("Failed to copy objects: " + ex.Message, "Pollination");
                return newSelecedObjs;
            }
        }

        /// <summary>
        /// Single-transform variant for Alt-drag and paste duplication: all copies share one
        /// transform, and the rest follows the group version.
        /// </summary>
        private List<ObjRef> HandleRhinoObjectDuplication(RhinoDoc doc,
            List<RhinoObject> copiedObjs, Transform transform)
        {
            var newSelecedObjs = new List<ObjRef>();
            if (copiedObjs.Count == 0)
                return newSelecedObjs;
            try
            {
                if (IsEditingMode)
                {
                    CheckCopiedObjsInEditingMode(doc, copiedObjs);
                    return newSelecedObjs;
                }

                var copiedChildObjs = new List<HoneybeeBrepObject>();

                // we only need to check them when one undo redo is triggered
                // no need to check before undo/redo
                // what we need here is to prepare the command if the check is failed
                var undoRecordSN = doc.BeginUndoRecord("Duplicate HBObjs");

                var newObjs = CheckCopiedObjs(doc, copiedObjs, transform, out var childOjs);
                copiedChildObjs.AddRange(childOjs);

                foreach (var copy in copiedChildObjs)
                {
                    doc.Objects.AddRhinoObject(copy);
                }

                // since we are following rhino undo/redo command
                // there is no need to addmore actions to Undo record
                var newObjRefs = Core.ModelEntity.CurrentModel.Add(doc, newObjs);
                if (undoRecordSN != 0) doc.EndUndoRecord(undoRecordSN);

                newSelecedObjs.AddRange(newObjRefs);
                newSelecedObjs.AddRange(copiedChildObjs.Select(c => new ObjRef(c)));
                return newSelecedObjs;
            }
            catch (Exception ex)
            {
                Rhino.UI.Dialogs.ShowMessage("Failed to duplicate objects: " + ex.Message, "Pollination");
                return newSelecedObjs;
            }
        }

        #region Editted HBObjs result

        /// <summary>
        /// Turns copies made during an edit session into apertures, doors or shades and attaches
        /// them to the room or orphaned face being edited.
        /// </summary>
        private void CheckCopiedObjsInEditingMode(RhinoDoc doc, IEnumerable<RhinoObject> hbObjs)
        {
            var editingObjs = new List<HoneybeeBrepObject>();
            if (!IsEditingMode)
                return;

            // only for apertures and doors
            var copiedObjs = hbObjs.OfType<BrepObject>().ToList();

            // If the edited object is not a host brep, nothing is attached.
            if (!(OrphanedObjectMouseCallback.EditingRhinoObj is HostBrepObject host))
                return;

            foreach (var obj in copiedObjs)
            {

                // CreateHBObject accepts only aperture, door and shade data and throws
                // ArgumentException for anything else, which reaches the caller's catch and its
                // failure message.
                var hbObj = CreateHBObject(obj.BrepGeometry);
                doc.Objects.Replace(obj.Id, hbObj);
                editingObjs.Add(hbObj);
            }

            var apts = editingObjs.OfType<ApertureObject>();
            var doors = editingObjs.OfType<DoorObject>();
            var shades = editingObjs.OfType<ShadeObject>();

            // Hosts other than a room or an orphaned face get nothing attached, although the
            // copies were already replaced in the document above.
            if (host is RoomObject room)
            {
                var rooms = new List<RoomObject>() { room };
                RhinoCommands.PO_AddApertures.AddAperturesToRoom(doc, rooms, apts, false);
                RhinoCommands.PO_AddDoors.AddDoorToRoom(doc, rooms, doors, false);
                RhinoCommands.PO_AddShades.AddShadesToHost(doc, room, shades, false);
            }
            else if (host is OrphanedFaceObject faceObj)
            {
                var rooms = new List<OrphanedFaceObject>() { faceObj };
                RhinoCommands.PO_AddApertures.AddAperturesToOrphanedFaces(doc, rooms, apts, false);
                RhinoCommands.PO_AddDoors.AddDoorToOrphanedFaces(doc, rooms, doors, false);
                RhinoCommands.PO_AddShades.AddShadesToHost(doc, faceObj, shades, false);
            }
        }

        /// <summary>
        /// Rebuilds each copied object as its typed class. Already-typed objects are matched by C#
        /// type, plain Rhino objects by the data type stored on their geometry.
        /// </summary>
        private List<RhinoObject> CheckCopiedObjs(RhinoDoc doc, IEnumerable<RhinoObject> hbObjs, Transform transform, out List<HoneybeeBrepObject> childObjs)
        {
            var newObjs = hbObjs.ToList();
            var addedObjs = new List<RhinoObject>();
            childObjs = new List<HoneybeeBrepObject>();

            foreach (var obj in newObjs)
            {
                if (obj is HoneybeeBrepObject || obj is HoneybeeMeshObject || obj is HoneybeePointObject)
                {
                    switch (obj)
                    {
                        case ApertureObject aptObj:
                            // A hosted aperture copy is only removed from the document, since a
                            // copied host brings its own recreated children; orphaned ones are
                            // rebuilt with the transform.
                            if (!aptObj.Data.IsOrphaned)
                            {
                                Recreate(obj, doc);
                                break;
                            }
                            var isAptSupported = Recreate(obj, out ApertureObject recreatedAptObj, transform, doc);
                            if (isAptSupported)
                                addedObjs.Add(recreatedAptObj);
                            break;
                        case DoorObject doorObj:
                            if (!doorObj.Data.IsOrphaned)
                            {
                                Recreate(obj, doc);
                                break;
                            }
                            var isDoorSupported = Recreate(obj, out DoorObject recreatedDoorObj, transform, doc);
                            if (isDoorSupported)
                                addedObjs.Add(recreatedDoorObj);
                            break;
                        case RoomObject _:
                            // A failed room is not added, and its child list is then empty, so
                            // adding it below is harmless.
                            var isRoomSucceeded = Recreate(obj, out RoomObject recreatedRoomObj, out var recreatedChildObjs, transform);
                            if (isRoomSucceeded)
                                addedObjs.Add(recreatedRoomObj);
                            childObjs.AddRange(recreatedChildObjs);
                            break;
                        case OrphanedFaceObject _:
                            var isFaceValid = Recreate(obj, out OrphanedFaceObject recreatedFaceObj, transform, doc);
                            if (isFaceValid)
                                addedObjs.Add(recreatedFaceObj);
                            break;
                        case SensorGridObject _:
                            var isGridSucceeded = Recreate(obj, out SensorGridObject recreatedSensorGridObj, transform, doc);
                            if (isGridSucceeded)
                                addedObjs.Add(recreatedSensorGridObj);
                            break;
                        case ShadeObject shadeObj:
                            if (!shadeObj.Data.IsOrphaned)
                            {
                                Recreate(obj, doc);
                                break;
                            }
                            var isShadeSupported = Recreate(obj, out ShadeObject recreatedShadeObj, doc, transform);
                            if (isShadeSupported)
                                addedObjs.Add(recreatedShadeObj);
                            break;
                        case ViewObject _:
                            var isViewRecreated = Recreate(obj, out ViewObject recreatedViewObj, doc);
                            if (isViewRecreated)
                                addedObjs.Add(recreatedViewObj);
                            break;
                    }
                }
                else
                {
                    // Plain copies carry their Honeybee data on the geometry; the same per-type
                    // rules apply, and any data type not listed leaves the object untouched.
                    var geomentry = Core.EntityHelper.TryGetHoneybeeDataCopy(obj.Geometry);
                    switch (geomentry.DataType)
                    {
                        case Core.Data.DataType.Aperture:
                            if (!geomentry.IsOrphaned)
                            {
                                Recreate(obj, doc);
                                break;
                            }
                            var isSupported = Recreate(obj, out ApertureObject newAptObj, transform, doc);
                            if (isSupported)
                                addedObjs.Add(newAptObj);
                            break;
                        case Core.Data.DataType.Door:
                            if (!geomentry.IsOrphaned)
                            {
                                Recreate(obj, doc);
                                break;
                            }
                            var isSupportedDoor = Recreate(obj, out DoorObject newDoorObj, transform, doc);
                            if (isSupportedDoor)
                                addedObjs.Add(newDoorObj);
                            break;
                        case Core.Data.DataType.Room:
                            var isSucceeded = Recreate(obj, out RoomObject newRoomObj, out var newChildObjs, transform);
                            if (isSucceeded)
                                addedObjs.Add(newRoomObj);
                            childObjs.AddRange(newChildObjs);
                            break;
                        case Core.Data.DataType.Face:
                            var isValid = Recreate(obj, out OrphanedFaceObject newFaceObj, transform, doc);
                            if (isValid)
                                addedObjs.Add(newFaceObj);
                            break;
                        case Core.Data.DataType.SensorGrid:
                            var isSensorGridSucceeded = Recreate(obj, out SensorGridObject newSensorGridObj, transform, doc);
                            if (isSensorGridSucceeded)
                                addedObjs.Add(newSensorGridObj);
                            break;
                        case Core.Data.DataType.Shade:
                            if (!geomentry.IsOrphaned)
                            {
                                Recreate(obj, doc);
                                break;
                            }
                            var isSupportedShade = Recreate(obj, out ShadeObject newShadeObj, doc, transform);
                            if (isSupportedShade)
                                addedObjs.Add(newShadeObj);
                            break;
                        case Core.Data.DataType.View:
                            var isViewSucceedded = Recreate(obj, out ViewObject newViewObj, doc);
                            if (isViewSucceedded)
                                addedObjs.Add(newViewObj);
                            break;
                    }
                }
            }
            // Only objects whose recreation and document replacement succeeded are returned; the
            // room children come back through the out list.
            return addedObjs;
        }

        #endregion

        #region Exploded HBObjs

        /// <summary>
        /// Replaces the logged rooms with orphaned faces inside one undo record, and gives the
        /// model actions to delete or restore the rooms on redo and undo.
        /// </summary>
        private List<ObjRef> HandleExplodeRooms(RhinoDoc doc, uint end_runtime_number)
        {
            var result = new List<ObjRef>();
            // copy objects
            try
            {

                // get all rhino object which will be replaced
                var undoRecordSN = doc.BeginUndoRecord("Explode HBObjs");
                // The exploded objects are deleted quietly before the faces are built, so the room
                // geometry no longer shows alongside its pieces.
                var tobeDeletedRhObjIds = _eventPrep.GetExplodedObjs(end_runtime_number).Select(c => c.Id);

                // remove old rooms
                doc.Objects.Delete(tobeDeletedRhObjIds, true);

                // explode room
                var rms = _eventPrep.GetExplodRms(end_runtime_number);
                // Each room becomes one object per face plus its detached room-level shades.
                var allExplodedRooms = rms.SelectMany(c => ExplodeRoom(c)).ToList();

                // add action to undo record
                Action redo = () =>
                {
                    // By trigger Ctrl + Y in the main view
                    PrintDebugMessage($"EndCommand: {rms.Count} deleted..");
                    Core.ModelEntity.CurrentModel.Delete(rms);
                };

                Action undo = () =>
                {
                    // By trigger Ctrl + Z in the main view
                    PrintDebugMessage("_________undo Explode_________");
                    Core.ModelEntity.CurrentModel.Add(rms);
                };


                // create new rooms
                var newAdded = Core.ModelEntity.CurrentModel.Add(doc, allExplodedRooms, redo, undo);
                if (undoRecordSN != 0) doc.EndUndoRecord(undoRecordSN);
                // The selection gets the children of the new faces followed by the references the
                // model returns for the added objects.
                result.AddRange(allExplodedRooms.SelectMany(c => c.ChildObjects));
                result.AddRange(newAdded);
                return result;
            }
            catch (Exception ex)
            {
                Rhino.UI.Dialogs.ShowMessage("Failed to Explode objects: " + ex.Message, "Pollination");
                return result;
            }
        }

        /// <summary>
        /// Turns one room into one orphaned face per brep face, keeping each face's data and its
        /// hosted elements. For example, a six-faced box with one indoor shade yields seven
        /// objects.
        /// </summary>
        private List<HoneybeeBrepObject> ExplodeRoom(RoomObject rm)
        {
            var explodedObjs = new List<HoneybeeBrepObject>();
            foreach (var face in rm.BrepGeometry.Faces)
            {
                var brep = face.DuplicateFace(false);
                var faceData = Core.EntityHelper.TryGetFaceDataCopy(face);
                var hbFace = faceData.HBObjectCopy;
                var srf = new OrphanedFaceObject(brep, hbFace);
                // A new Id is assigned before the reference is built, so apertures, doors and
                // shades are re-hosted to the id this face will have in the document.
                srf.Id = System.Guid.NewGuid();
                var objref = new ObjRef(srf.Id);
                var portals = faceData.UpdateAptureHost(objref);
                srf.Data.AddApertures(portals);
                var doors = faceData.UpdateDoorHost(objref);
                srf.Data.AddDoors(doors);
                var indoorShades = faceData.UpdateIndoorShadesHost(objref);
                // The bool argument keeps indoor and outdoor shades on their own sides of the new
                // face.
                srf.Data.AddShades(indoorShades, true);
                var outdoorShades = faceData.UpdateOutdoorShadesHost(objref);
                srf.Data.AddShades(outdoorShades, false);
                explodedObjs.Add(srf);

            }

            foreach (var item in rm.IndoorShades)
            {
                var shade = item.Object() as ShadeObject;
                var child = shade.DuplicateShadeObject();
                // Room-level shades have no face to move to, so each copy is detached from any
                // host and replaces the original shade in place.
                child.SetDirectHost(null);
                shade.Document.Objects.Replace(new ObjRef(shade.Id), child);
                explodedObjs.Add(child);
            }

            foreach (var item in rm.OutdoorShades)
            {
                var shade = item.Object() as ShadeObject;
                var child = shade.DuplicateShadeObject();
                child.SetDirectHost(null);
                shade.Document.Objects.Replace(new ObjRef(shade.Id), child);
                explodedObjs.Add(child);
            }

            return explodedObjs;
        }
        #endregion

        #region Join HBObjs

        /// <summary>
        /// Turns the breps a Join produced back into rooms or elements inside one undo record; the
        /// actions let the model remove or restore the consumed objects on redo and undo.
        /// </summary>
        private IEnumerable<ObjRef> HandleJoinedRoom(RhinoDoc doc, List<RhinoObject> addedObjs, IEnumerable<HoneybeeBrepObject> deletedObjs)
        {
            var result = new List<ObjRef>();
            // copy objects
            try
            {
                // get all rhino object which will be replaced
                var undoRecordSN = doc.BeginUndoRecord("Join HBObjs");
                var joinedRooms = ProcessJoinedRoom(doc, addedObjs, deletedObjs, out var objsBeforeJoined);

                // add action to undo record
                Action redo = () =>
                {
                    // By trigger Ctrl + Y in the main view
                    Core.ModelEntity.CurrentModel.Delete(objsBeforeJoined);
                };

                Action undo = () =>
                {
                    // By trigger Ctrl + Z in the main view
                    PrintDebugMessage("_________undo Join _________");
                    Core.ModelEntity.CurrentModel.Add(objsBeforeJoined);
                };

                var joinedHBObjs = Core.ModelEntity.CurrentModel.Add(doc, joinedRooms, redo, undo);
                if (undoRecordSN != 0) doc.EndUndoRecord(undoRecordSN);
                // The selection gets the children of the joined objects followed by the references
                // returned by the model Add.
                result.AddRange(joinedRooms.SelectMany(c => c.ChildObjects));
                result.AddRange(joinedHBObjs);
                return result;
            }
            catch (Exception ex)
            {
                Rhino.UI.Dialogs.ShowMessage("Failed to join objects: " + ex.Message, "Pollination");
                return result;
            }
        }

        /// <summary>
        /// Classifies each brep produced by a join: it becomes a room, is rebuilt as an element, or
        /// is deleted. The consumed inputs are returned through the out list.
        /// </summary>
        private IEnumerable<HoneybeeBrepObject> ProcessJoinedRoom(RhinoDoc doc, List<RhinoObject> addedObjs,
            IEnumerable<HoneybeeBrepObject> deletedObjs, out List<HoneybeeBrepObject> objsBeforeJoined)
        {
            var savedOrphanedRoom = new List<RoomObject>();
            objsBeforeJoined = new List<HoneybeeBrepObject>();

            // Only joins that consumed an orphaned face or a room are handled; otherwise nothing
            // is returned.
            if (!deletedObjs.OfType<OrphanedFaceObject>().Any() && !deletedObjs.OfType<RoomObject>().Any()) return savedOrphanedRoom;

            var addedSolidBrpes = addedObjs.OfType<BrepObject>().Select(c => c.BrepGeometry).Where(c => c.IsSolid);

            var hasJoinedFaceObj = addedSolidBrpes.Any();

            // A join with no solid result shows a warning outside editing mode and is still
            // treated as joined, so the next step keeps the consumed faces as join inputs.
            if (!hasJoinedFaceObj)
            {
                if(!IsEditingMode)
                    Rhino.UI.Dialogs.ShowMessage("Failed to join Orphaned faces to a solid geometry. An Invalid-Room is created!", "Pollination", ShowMessageButton.OK, ShowMessageIcon.Warning);
                hasJoinedFaceObj = true;
            }

            // if the orphaned face are not joined together for a solid, an invalid room is generated
            // in this case we need to copy the hbdata from the first joined room
            // so the invlaid room can inherit the hbdata from the old room
            var oldRoom = deletedObjs.OfType<RoomObject>().FirstOrDefault(c => c.HasErrorMessage);

            PrintDebugMessage($"EndCommand: {deletedObjs.Count()} deleted..");
            // The consumed orphaned faces are kept as join inputs, while consumed apertures, doors
            // and shades come back as duplicates with their old ids.
            FilterDeletedObjsInJoin(deletedObjs, hasJoinedFaceObj, out List<OrphanedFaceObject> joinedOrphaned, out var childObjsTobeAddedBack);
            objsBeforeJoined.AddRange(joinedOrphaned);
            if (oldRoom is not null)
                objsBeforeJoined.Add(oldRoom);

            foreach (var item in childObjsTobeAddedBack)
            {
                doc.Objects.AddRhinoObject(item);
            }

            // filter newly created objects
            PrintDebugMessage($"EndCommand: {addedObjs.Count()} added..");
            var newObjs = new List<RhinoObject>();
            var processedChilds = new List<HoneybeeBrepObject>();

            // Multi-face breps with any non-face data, and single faces with invalid data, are
            // discarded. A single orphaned face is rebuilt as its own type under the brep's id.
            foreach (var item in addedObjs)
            {
                if (!(item is BrepObject brepObj))
                    continue;
                if (brepObj.BrepGeometry.Faces.Count > 1)
                {
                    if (brepObj.BrepGeometry.Faces.Any(c => Core.EntityHelper.TryGetHBDataType(c) != Core.Data.DataType.Face))
                    {
                        newObjs.Add(brepObj);
                        continue;
                    }
                }
                else
                {
                    var face = brepObj.BrepGeometry.Faces.FirstOrDefault();
                    var data = Core.EntityHelper.TryGetHoneybeeDataCopy(face);
                    if (!data.IsValid)
                    {
                        newObjs.Add(item);
                        continue;
                    }

                    if (data.IsOrphaned)
                    {
                        var newDataType = Core.EntityHelper.TryGetHBDataType(face);
                        var geo = brepObj.BrepGeometry;
                        HoneybeeBrepObject newObjFace = null;
                        switch (newDataType)
                        {
                            case Core.Data.DataType.Aperture:
                                newObjFace = Core.EntityHelper.TryGetApertureDataCopy(geo).RecreateObject(geo);
                                break;
                            case Core.Data.DataType.Door:
                                newObjFace = Core.EntityHelper.TryGetDoorDataCopy(geo).RecreateObject(geo);
                                break;
                            case Core.Data.DataType.Room:
                                newObjFace = Core.EntityHelper.TryGetRoomDataCopy(geo).RecreateObject(geo);
                                break;
                            case Core.Data.DataType.Face:
                                newObjFace = Core.EntityHelper.TryGetFaceDataCopy(geo).RecreateObject(geo);
                                break;
                            case Core.Data.DataType.Shade:
                                newObjFace = Core.EntityHelper.TryGetShadeDataCopy(geo).RecreateObject(geo);
                                break;
                        }
                        newObjFace.Id = brepObj.Id;
                        processedChilds.Add(newObjFace);
                        continue;
                    }
                }

                // Faces joined from plain surfaces get new face data built with the fixed
                // arguments shown; faces that already carry data are left as they are.
                var geometry = brepObj.BrepGeometry;
                foreach (var surface in geometry.Faces)
                {
                    if (Core.EntityHelper.IsHBObj(surface)) continue;

                    var hbData = new Core.Data.FaceData(surface, 30, 0.001);
                    //ideally we should set the data earlier but just in case
                    Core.Data.FaceData.SetData(surface, hbData);
                }

                // the created brep could be a collection of faces that needs to be joined don't overwrite the existing BH Data
                if (geometry.Faces.All(c => Core.EntityHelper.TryGetFaceDataCopy(c).IsOrphaned))
                {
                    RoomObject roomObj = null;
                    HoneybeeSchema.Room hbData = null;

                    // The old invalid room lends its data only when the new brep has at least as
                    // many faces. For example, six faces against the old room's six inherit it,
                    // five do not; in editing mode the edit session's room data takes precedence.
                    if (oldRoom is not null && !(geometry.Faces.Count < oldRoom.BrepGeometry.Faces.Count))
                        hbData = oldRoom.Data.HBObjectCopy;

                    if (IsEditingMode && OrphanedObjectMouseCallback.CurrentHBData is HoneybeeSchema.Room)
                        hbData = OrphanedObjectMouseCallback.CurrentHBData as HoneybeeSchema.Room;

                    try
                    {
                        // A brep that fails the room check throws InValidHBObj; the room is then
                        // built with the error attached and data produced by ToHBRoom's
                        // third-argument variant.
                        _ = geometry.CheckIfRoomBrepObjectValid(doc.ModelAbsoluteTolerance);
                        hbData = hbData ?? Core.Convert.ToHBRoom(geometry, doc.ModelAbsoluteTolerance);
                        roomObj = new RoomObject(geometry, hbData);
                    }
                    catch (InValidHBObj err)
                    {
                        hbData = hbData ?? Core.Convert.ToHBRoom(geometry, doc.ModelAbsoluteTolerance, true);
                        roomObj = new RoomObject(geometry, hbData, err);
                    }

                    // Keeps the brep's document id, so the model update replaces that same object
                    // instead of adding a second one.
                    roomObj.Id = brepObj.Id;

                    // Add room ref to all the faces
                    var roomRef = new ObjRef(roomObj.Id);
                    // Every face re-points its apertures, doors and shades to the new room, and
                    // the updated data is written back onto the face.
                    foreach (var surface in geometry.Faces)
                    {
                        var sfData = Core.EntityHelper.TryGetFaceDataCopy(surface);
                        _ = sfData.UpdateAptureHost(roomRef);
                        _ = sfData.UpdateDoorHost(roomRef);
                        _ = sfData.UpdateIndoorShadesHost(roomRef);
                        _ = sfData.UpdateOutdoorShadesHost(roomRef);
                        Core.Data.FaceData.SetData(surface, sfData);
                    }

                    processedChilds.Add(roomObj);
                    continue;
                }

                // Any brep not consumed above, such as a multi-face brep of face data that is not
                // all orphaned, is discarded.
                newObjs.Add(item);
            }

            foreach (var item in newObjs)
            {
                // Discarded breps are removed quietly; only the objects in processedChilds reach
                // the model.
                doc.Objects.Delete(item, true);
            }

            return processedChilds;
        }

        /// <summary>
        /// Splits the objects a join deleted: orphaned faces become join inputs, and apertures,
        /// doors and shades are duplicated with their old ids so they can be added back. Rooms fall
        /// into neither list.
        /// </summary>
        private void FilterDeletedObjsInJoin(IEnumerable<HoneybeeBrepObject> deletedObjs, bool isJoined, out List<OrphanedFaceObject> joinedOrphaned, out List<HoneybeeBrepObject> childObjsTobeAddedBack)
        {
            joinedOrphaned = new List<OrphanedFaceObject>();
            childObjsTobeAddedBack = new List<HoneybeeBrepObject>();

            foreach (var deletedObj in deletedObjs)
            {
                HoneybeeBrepObject duplicatedObj = null;
                if (deletedObj is OrphanedFaceObject faceObj)
                {
                    if (isJoined)
                    {
                        joinedOrphaned.Add(faceObj);
                        continue;
                    }
                    duplicatedObj = faceObj.DuplicateOrphanedFaceObject();
                }
                else if (deletedObj is ApertureObject aptObj)
                {
                    duplicatedObj = aptObj.DuplicateApertureObject();
                }
                else if (deletedObj is DoorObject doorObj)
                {
                    duplicatedObj = doorObj.DuplicateDoorObject();
                }
                else if (deletedObj is ShadeObject shadeObj)
                {
                    duplicatedObj = shadeObj.DuplicateShadeObject();
                }

                if (duplicatedObj != null)
                {
                    duplicatedObj.Id = deletedObj.Id;
                    childObjsTobeAddedBack.Add(duplicatedObj);
                }
            }
        }

        #endregion

        #region Split HBObjs

        /// <summary>
        /// Rebuilds rooms whose faces were split inside one undo record, then selects their
        /// children and the replaced rooms.
        /// </summary>
        private List<ObjRef> HandleSplitRoomFace(RhinoDoc doc, List<BrepObject> splitedObjs)
        {
            var result = new List<ObjRef>();

            // copy objects
            var undoRecordSN = doc.BeginUndoRecord("Join HBObjs");

            // here we can't delete the apertures and doors because of the correct index of the faces in a singleface could be changed.
            // all the position rely on the mesh of the room in E+/HB model
            // so if we change the position of the faces, the index of the windows will be not matching
            var procssedResult = CheckSplitRoomFace(doc, splitedObjs);

            var replacedObjs = Core.ModelEntity.CurrentModel.Update(doc, procssedResult);

            if (undoRecordSN != 0) doc.EndUndoRecord(undoRecordSN);

            result.AddRange(procssedResult.SelectMany(c => c.ChildObjects));
            result.AddRange(replacedObjs);
            return result;
        }

        /// <summary>
        /// Gives each split piece its own face data: the first piece with a given identifier keeps
        /// it, and every later piece gets new data and copies of the openings inside its bounds.
        /// </summary>
        private List<RoomObject> CheckSplitRoomFace(RhinoDoc doc, List<BrepObject> splitedObjs)
        {
            var newObjs = new List<RoomObject>();

            foreach (var obj in splitedObjs)
            {
                var geometryType = Core.EntityHelper.TryGetHBDataType(obj.Geometry);
                if (geometryType != Core.Data.DataType.Room) continue;

                var newGeom = obj.BrepGeometry.DuplicateBrep();
                // Shrinking trims each face's underlying surface to its trimmed area, so the
                // bounding-box tests below measure the piece rather than the original surface.
                newGeom.Faces.ShrinkFaces();

                // adjust the objects
                var processedIds = new List<string>();

                foreach (var face in newGeom.Faces)
                {
                    var faceData = Core.EntityHelper.TryGetFaceDataCopy(face);
                    // Trace: wall W split into two pieces that both carry identifier W; the first
                    // keeps W, the second gets a new id, and its apertures and doors are copied
                    // with new ids while the originals are deleted.
                    if (!processedIds.Contains(faceData.Identifier))
                    {
                        processedIds.Add(faceData.Identifier);
                    }
                    else
                    {
                        var newData = faceData.HBObjectCopy;
                        var newFaceData = new Core.Data.FaceData(newData);

                        // duplicate apertures and doors

                        // test overlap for apertures
                        var fBox = face.GetBoundingBox(true);
                        // Openings are assigned to a piece when their bounding box lies inside the
                        // piece's bounding box.
                        var chdAps = faceData.ApertureObjects.Where(c => fBox.Contains(c.BrepGeometry.GetBoundingBox(false)));
                        var chdDrs = faceData.DoorObjects.Where(c => fBox.Contains(c.BrepGeometry.GetBoundingBox(false)));

                        foreach (var item in chdAps)
                        {
                            var newAp = item.DuplicateApertureObject();
                            newAp.ResetHBObjID(Core.Data.NewIdOption.ForceNew);
                            newAp.Id = System.Guid.NewGuid();
                            newFaceData.AddApertures(new List<ObjRef> { new ObjRef(newAp.Id) });
                            doc.Objects.AddRhinoObject(newAp);
                            doc.Objects.Delete(item, true, true);
                        }

                        foreach (var item in chdDrs)
                        {
                            var newDoor = item.DuplicateDoorObject();
                            newDoor.ResetHBObjID(Core.Data.NewIdOption.ForceNew);
                            newDoor.Id = System.Guid.NewGuid();
                            newFaceData.AddDoors(new List<ObjRef> { new ObjRef(newDoor.Id) });
                            doc.Objects.AddRhinoObject(newDoor);
                            doc.Objects.Delete(item, true, true);
                        }

                        newFaceData.ResetHBObjID(Core.Data.NewIdOption.ForceNew);
                        faceData = newFaceData;
                    }

                    Core.Data.FaceData.SetData(face, faceData);
                }

                // update room data
                var roomData = Core.EntityHelper.TryGetRoomDataCopy(newGeom);
                var newRoomObj = new RoomObject(newGeom, roomData);
                // The room keeps the original object id, so the model update replaces it in place.
                newRoomObj.Id = obj.Id;
                newObjs.Add(newRoomObj);
            }

            return newObjs;
        }

        #endregion

        #region Merge HBObjs

        /// <summary>
        /// Rebuilds rooms after a face merge inside one undo record, then selects their children
        /// and the replaced rooms.
        /// </summary>
        private List<ObjRef> HandleMergedFacesRoom(RhinoDoc doc, IEnumerable<RoomObject> oldRooms, IEnumerable<BrepObject> faceMergedObj)
        {
            var result = new List<ObjRef>();

            // copy objects
            var undoRecordSN = doc.BeginUndoRecord("Merge HBObjs");

            // here we can't delete the apertures and doors because of the correct index of the faces in a singleface could be changed.
            // all the position rely on the mesh of the room in E+/HB model
            // so if we change the position of the faces, the index of the windows will be not matching
            var procssedResult = CheckMergedFacesRoom(doc, oldRooms, faceMergedObj);

            var replacedObjs = Core.ModelEntity.CurrentModel.Update(doc, procssedResult);

            if (undoRecordSN != 0) doc.EndUndoRecord(undoRecordSN);

            result.AddRange(procssedResult.SelectMany(c => c.ChildObjects));
            result.AddRange(replacedObjs);
            return result;
        }

        /// <summary>
        /// Moves the apertures, doors and shades of the faces that disappeared in a merge onto the
        /// merged face, then rebuilds the room as a solid.
        /// </summary>
        private List<RoomObject> CheckMergedFacesRoom(RhinoDoc doc, IEnumerable<RoomObject> oldRooms, IEnumerable<BrepObject> faceMergedObj)
        {
            var newObjs = new List<RoomObject>();

            foreach (var obj in faceMergedObj)
            {
                var geometryType = Core.EntityHelper.TryGetHBDataType(obj.Geometry);
                if (geometryType != Core.Data.DataType.Room) continue;

                var newGeom = obj.BrepGeometry.DuplicateBrep();
                var roomData = Core.EntityHelper.TryGetRoomDataCopy(newGeom);

                var oldRoom = oldRooms.FirstOrDefault(c => c.Id == obj.Id);
                // Merged-away faces are the old room's faces whose identifier is missing from the
                // valid faces of the new geometry; the old room is matched by the same object id.
                var nonMergedFaceIds = oldRoom.BrepGeometry.Faces.Select(c => Core.EntityHelper.TryGetFaceDataCopy(c));
                var mergedFaceIds = newGeom.Faces.Select(c => Core.EntityHelper.TryGetFaceDataCopy(c)).Where(c => c.IsValid).Select(c => c.Identifier);
                var mergedfaces = nonMergedFaceIds.Where(c => !mergedFaceIds.Contains(c.Identifier)).ToList();
                var allAps = mergedfaces.SelectMany(c => c.ApertureObjRefsWithoutHistory).ToList();
                var allDoors = mergedfaces.SelectMany(c => c.DoorObjRefsWithoutHistory).ToList();
                var allIndoorShades = mergedfaces.SelectMany(c => c.IndoorShadeObjRefsWithoutHistory).ToList();
                var allOutdoorShades = mergedfaces.SelectMany(c => c.OutdoorShadeObjRefsWithoutHistory).ToList();

                //rebuild data
                var roomFaceData = mergedfaces.FirstOrDefault();

                roomFaceData.ClearApertures();
                roomFaceData.ClearDoors();
                roomFaceData.ClearAllShades();
                var topObjRef = new ObjRef(obj.Id);
                roomFaceData.UpdateAptureHost(topObjRef);
                roomFaceData.UpdateDoorHost(topObjRef);
                roomFaceData.AddApertures(allAps);
                roomFaceData.AddDoors(allDoors);
                roomFaceData.AddShades(allIndoorShades, true);
                roomFaceData.AddShades(allOutdoorShades, false);

                var gAbTol = doc.ModelAbsoluteTolerance;
                var gAgTol = doc.ModelAngleToleranceRadians;
                newGeom.Faces.ShrinkFaces();
                // Faces are grouped by whether they carry valid data; the face without data is the
                // merged one and is rebuilt as a planar brep that receives the combined data.
                var gps = newGeom.Faces.GroupBy(c => Core.EntityHelper.TryGetFaceDataCopy(c).IsValid, c => c);

                var newFaces = gps.FirstOrDefault(c => c.Key).Select(c => c.DuplicateFace(false)).ToList();
                var oldFaces = gps.FirstOrDefault(c => !c.Key).ToList();
                if (oldFaces.Any())
                {
                    // Trace: faces F1 and F2 merged into one face without data; mergedfaces is
                    // [F1, F2], so F1's data also takes F2's windows, and only the first ungrouped
                    // face is turned into a planar brep.
                    var joinedFace = oldFaces[0].ToPlanarBrep(gAbTol, gAgTol);
                    Core.Data.FaceData.SetData(joinedFace.Faces[0], roomFaceData);
                    newFaces.Add(joinedFace);
                }

                // The pieces are joined within the model tolerance, and the first closed solid
                // becomes the room geometry.
                var solidBrep = Brep.CreateSolid(newFaces, gAbTol).FirstOrDefault(c => c.IsSolid);

                // update room data
                var newRoomObj = new RoomObject(solidBrep, roomData);
                newRoomObj.Id = obj.Id;
                newObjs.Add(newRoomObj);
            }

            return newObjs;
        }
        #endregion

        #region MoveElem HBObjs

        /// <summary>
        /// Pairs old and new objects by id, rebuilds each, updates top hosts through the model and
        /// replaces the rest directly, all inside one undo record.
        /// </summary>
        private List<ObjRef> HandleMoveElem(RhinoDoc doc, IEnumerable<HoneybeeBrepObject> oldObjs,
            IEnumerable<BrepObject> newObjs, out List<InValidHBObj> errors)
        {
            var relationships = oldObjs.Select(@_ => new
            {
                oldObj = @_,
                newObj = newObjs.FirstOrDefault(n => n.Id == @_.Id)
            });

            var result = new List<ObjRef>();
            errors = new List<InValidHBObj>();

            var undoRecordSN = doc.BeginUndoRecord("MoveElement HBObjs");

            var processed = new List<HoneybeeBrepObject>();
            foreach (var item in relationships)
            {
                try
                {
                    // Old objects without a new brep of the same id are skipped; an InValidHBObj
                    // from one item is collected and the loop goes on.
                    if (item.newObj is null) continue;
                    var newObj = CheckMoveElemObjs(doc, item.oldObj, item.newObj);

                    // Top hosts go through the model update so their children stay in step; other
                    // elements are replaced in the document directly.
                    if (newObj is HoneybeeBrepObject procssedResult && procssedResult.IsTopHost)
                        processed.Add(procssedResult);
                    else
                        doc.Objects.Replace(item.oldObj.Id, newObj);
                }
                catch (InValidHBObj err)
                {
                    errors.Add(err);
                }
            }

            var replacedObjs = Core.ModelEntity.CurrentModel.Update(doc, processed);
            result.AddRange(processed.SelectMany(c => c.ChildObjects));
            result.AddRange(replacedObjs);


            if (undoRecordSN != 0) doc.EndUndoRecord(undoRecordSN);

            return result;
        }

        /// <summary>
        /// Builds the typed object for an element's new geometry, keeping the old data and id.
        /// </summary>
        private HoneybeeBrepObject CheckMoveElemObjs(RhinoDoc doc, HoneybeeBrepObject oldObj, BrepObject newObj)
        {
            if (oldObj.Id != newObj.Id)
            {
                throw new ArgumentException("Non-matched objects");
            }

            var procssedResult = new List<HoneybeeBrepObject>();
            HoneybeeBrepObject result = null;

            var geom = newObj.BrepGeometry;
            var gAbTol = doc.ModelAbsoluteTolerance;

            if (oldObj is RoomObject roomObj)
            {
                // check orientation
                var newOrtframes = geom.Faces;
                var oldOrtframes = roomObj.BrepGeometry.Faces;

                // A room whose face count changed is returned unchanged, because face data is
                // copied by position and would then land on the wrong faces.
                if (newOrtframes.Count != oldOrtframes.Count)
                {
                    return roomObj;
                }

                // Face data is copied pairwise by index, which relies on the move keeping the face
                // order.
                foreach (var item in newOrtframes.Zip(oldOrtframes, (n, o) => new { oldF = o, newF = n }))
                {
                    var faceData = Core.EntityHelper.TryGetFaceDataCopy(item.oldF);
                    Core.Data.FaceData.SetData(item.newF, faceData);
                }

                // An invalid room is still built, carrying its error, so the move is kept and the
                // room can be labelled.
                var valid = geom.CheckIfRoomBrepObjectValid(gAbTol, out var err);

                RoomObject newRoomObj = null;
                if (valid)
                {
                    newRoomObj = new RoomObject(geom, roomObj.Data.HBObjectCopy);
                }
                else
                {
                    newRoomObj = new RoomObject(geom, roomObj.Data.HBObjectCopy, err);
                }

                result = newRoomObj;
            }
            else if (oldObj is ApertureObject aptObj)
            {
                var data = aptObj.Data;
                result = new ApertureObject(geom, data);
            }
            else if (oldObj is DoorObject doorObj)
            {
                var data = doorObj.Data;
                result = new DoorObject(geom, data);
            }
            else if (oldObj is ShadeObject shadeObj)
            {
                var data = shadeObj.Data;
                result = new ShadeObject(geom, data);
            }
            else if (oldObj is OrphanedFaceObject faceObj)
            {
                var data = faceObj.Data;
                result = new OrphanedFaceObject(geom, data);
            }

            // Unsupported types return the old object, which the caller then puts back in place of
            // the new brep.
            if (result is null) return oldObj;

            result.Id = oldObj.Id;
            return result;
        }

        private List<ObjRef> HandleDragMoveElem(RhinoDoc doc, IEnumerable<HoneybeeBrepObject> oldObjs,
            IEnumerable<BrepObject> newObjs, out List<InValidHBObj> errors)
        {
            var result = HandleMoveElem(doc, oldObjs, newObjs, out errors);

            return result;
        }

        #endregion

        #region Flip HBObjs

        /// <summary>
        /// Replaces flipped plain breps with typed objects inside one undo record and selects the
        /// results.
        /// </summary>
        private List<ObjRef> HandleFlippedRhinoObject(RhinoDoc doc, List<RhinoObject> flippedObjs)
        {
            var newSelecedObjs = new List<ObjRef>();
            if (flippedObjs.Count == 0)
                return newSelecedObjs;
            var hbObjs = flippedObjs.OfType<BrepObject>();
            if (hbObjs.Count() == 0)
                return newSelecedObjs;
            try
            {
                var undoRecordSN = doc.BeginUndoRecord("Fliped HBObjs");
                var newObjs = CheckFlippedObjs(doc, hbObjs);
                if (undoRecordSN != 0) doc.EndUndoRecord(undoRecordSN);
                var newObjRefs = newObjs.Select(c => new ObjRef(c)).ToList();
                return newObjRefs;
            }
            catch (Exception ex)
            {
                Rhino.UI.Dialogs.ShowMessage("Failed to flip objects: " + ex.Message, "Pollination");
                return newSelecedObjs;
            }
        }

        /// <summary>
        /// Rebuilds each flipped plain brep from the data on its geometry and replaces it while
        /// keeping its attributes.
        /// </summary>
        private List<HoneybeeBrepObject> CheckFlippedObjs(RhinoDoc doc, IEnumerable<BrepObject> hbObjs)
        {
            var newObjs = new List<HoneybeeBrepObject>();
            foreach (var obj in hbObjs)
            {
                // Objects that are already typed Honeybee breps are skipped; only plain breps
                // carrying data are converted.
                if (obj is HoneybeeBrepObject)
                    continue;

                var data = Core.EntityHelper.TryGetHoneybeeDataCopy(obj.Geometry);
                HoneybeeBrepObject newObjInstance = null;

                switch (data.DataType)
                {
                    case Core.Data.DataType.Aperture:
                        Recreate(obj, out ApertureObject newAptObj);
                        newObjs.Add(newAptObj);
                        newObjInstance = newAptObj;
                        break;
                    case Core.Data.DataType.Door:
                        Recreate(obj, out DoorObject newDoorObj);
                        newObjs.Add(newDoorObj);
                        newObjInstance = newDoorObj;
                        break;
                    case Core.Data.DataType.Room:
                        Recreate(obj, out RoomObject newRoomObj);
                        newObjs.Add(newRoomObj);
                        newObjInstance = newRoomObj;
                        break;
                    case Core.Data.DataType.Face:
                        Recreate(obj, out OrphanedFaceObject newFaceObj);
                        newObjs.Add(newFaceObj);
                        newObjInstance = newFaceObj;
                        break;
                    case Core.Data.DataType.Shade:
                        Recreate(obj, out ShadeObject newShadeObj);
                        newObjs.Add(newShadeObj);
                        newObjInstance = newShadeObj;
                        break;
                    default:
                        // Unsupported data throws, which the caller catches to show one failure
                        // message and select nothing.
                        throw new ArgumentException($"{data.DataType} is not supported geometry for flipping");
                }

                // Attributes are read before Replace, which swaps out the old object, and are
                // restored and committed on the new one afterwards.
                var att = obj.Attributes.Duplicate();
                doc.Objects.Replace(new ObjRef(obj.Id), newObjInstance);
                newObjInstance.Attributes = att;
                newObjInstance.CommitChanges();
            }

            return newObjs;
        }


        #endregion

        #region Capped HBObjs

        /// <summary>
        /// Rebuilds capped rooms inside one undo record; it does nothing unless the number of new
        /// breps equals the number of old rooms.
        /// </summary>
        private List<ObjRef> HandleCappedRhinoObject(RhinoDoc doc, IEnumerable<RoomObject> oldObjs, IEnumerable<RhinoObject> newObjs)
        {
            var newSelecedObjs = new List<ObjRef>();
            if (newObjs.Count() == 0)
                return newSelecedObjs;
            var hbObjs = newObjs.OfType<BrepObject>();
            if (hbObjs.Count() != oldObjs.Count())
                return newSelecedObjs;
            try
            {
                var undoRecordSN = doc.BeginUndoRecord("Capped HBObjs");
                var processedObjs = CheckCappedObjs(doc, oldObjs, hbObjs);
                var result = Core.ModelEntity.CurrentModel.Update(doc, processedObjs);
                if (undoRecordSN != 0) doc.EndUndoRecord(undoRecordSN);
                return result.ToList();
            }
            catch (Exception ex)
            {
                Rhino.UI.Dialogs.ShowMessage("Failed to cap rooms: " + ex.Message, "Pollination");
                return newSelecedObjs;
            }
        }

        /// <summary>
        /// Pairs old rooms and capped breps by position, so the n-th cap result belongs to the n-th
        /// logged room.
        /// </summary>
        private List<RoomObject> CheckCappedObjs(RhinoDoc doc, IEnumerable<RoomObject> oldObjs, IEnumerable<BrepObject> newObjs)
        {
            var newObjSet = oldObjs.Zip(newObjs, (o, n) => new { o, n });
            var newObjs_ = new List<RoomObject>();
            foreach (var objSet in newObjSet)
            {
                var oldObj = objSet.o;

                var oldData = oldObj.Data.Duplicate();
                var newGeom = objSet.n.BrepGeometry.DuplicateBrep();
                foreach (var face in newGeom.Faces)
                {
                    var faceData = Core.EntityHelper.TryGetFaceDataCopy(face);
                    // Faces that already carry valid data keep it; only the new cap faces get
                    // fresh data built with the fixed arguments.
                    if (faceData.IsValid) continue;

                    faceData = new Core.Data.FaceData(face, 30, 0.001);
                    Core.Data.FaceData.SetData(face, faceData);
                }

                RoomObject newObj = null;
                try
                {
                    // The tolerance constructor validates the room and throws InValidHBObj on
                    // failure; the fallback keeps the room with its error attached.
                    newObj = new RoomObject(newGeom, oldData.HBObjectCopy, doc.ModelAbsoluteTolerance);
                }
                catch (InValidHBObj err)
                {
                    newObj = new RoomObject(newGeom, oldData.HBObjectCopy, err);
                }

                var att = oldObj.Attributes.Duplicate();
                doc.Objects.Replace(new ObjRef(oldObj.Id), newObj);
                newObj.Attributes = att;
                newObj.CommitChanges();
                newObjs_.Add(newObj);
            }

            return newObjs_;
        }


        #endregion

        #region Trim/Untrim HBObjs

        /// <summary>
        /// Rebuilds each trimmed or untrimmed object on its new geometry as the same type with
        /// duplicated data, keeping the old id and attributes.
        /// </summary>
        private List<ObjRef> HandleTrimUntrimmedRhinoObject(RhinoDoc doc, Dictionary<BrepObject, HoneybeeBrepObject> trimmedObjs)
        {
            var newSelecedObjs = new List<ObjRef>();
            if (trimmedObjs.Count() == 0)
                return newSelecedObjs;

            try
            {
                var undoRecordSN = doc.BeginUndoRecord("Trim/Untrim HBObjs");
                var newObjs = new List<HoneybeeBrepObject>();
                foreach (var item in trimmedObjs)
                {
                    var oldObj = item.Value;
                    var newData = Core.EntityHelper.TryGetHoneybeeDataCopy(oldObj.BrepGeometry);
                    var geom = item.Key.BrepGeometry;
                    // Unsupported types throw, which the catch below turns into one message and an
                    // empty selection.
                    HoneybeeBrepObject newObj = oldObj switch
                    {
                        ApertureObject apt => new ApertureObject(geom, apt.Data.Duplicate()),
                        DoorObject doo => new DoorObject(geom, doo.Data.Duplicate()),
                        RoomObject roo => new RoomObject(geom, roo.Data.Duplicate()),
                        OrphanedFaceObject fOs => new OrphanedFaceObject(geom, fOs.Data.Duplicate()),
                        ShadeObject sha => new ShadeObject(geom, sha.Data.Duplicate()),
                        _ => throw new ArgumentException($"Failed to handle trim/untrim {newData.DataType}"),
                    };

                    newObj.Id = oldObj.Id;
                    var att = oldObj.Attributes.Duplicate();
                    doc.Objects.Replace(new ObjRef(oldObj.Id), newObj);
                    newObj.Attributes = att;
                    newObj.CommitChanges();
                    newObjs.Add(newObj);
                }

                var result = Core.ModelEntity.CurrentModel.Update(doc, newObjs);
                if (undoRecordSN != 0) doc.EndUndoRecord(undoRecordSN);
                return result.ToList();
            }
            catch (Exception ex)
            {
                Rhino.UI.Dialogs.ShowMessage("Failed to handle trim/untrim object: " + ex.Message, "Pollination");
                return newSelecedObjs;
            }
        }

        #endregion

        /// <summary>
        /// Builds a new aperture, door or shade from the data on a brep, with a new Honeybee id and
        /// a direct host set to a newly generated Guid.
        /// </summary>
        internal static HoneybeeBrepObject CreateHBObject(Brep geometry)
        {
            var geomDataObj = Core.EntityHelper.TryGetHoneybeeDataCopy(geometry);
            var dataType = geomDataObj.DataType;

            var ObjRef = new ObjRef(System.Guid.NewGuid());

            switch (dataType)
            {
                case Core.Data.DataType.Aperture:
                    var aptData = Core.EntityHelper.TryGetApertureDataCopy(geometry);
                    var newAptObjDup = aptData.RecreateObject(geometry);
                    newAptObjDup.ResetHBObjID(Core.Data.NewIdOption.ForceNew);
                    // Apertures and doors also get their boundary condition reset; shades have
                    // none to reset.
                    newAptObjDup.ResetBoundaryCondition(false);
                    newAptObjDup.SetDirectHost(ObjRef);
                    return newAptObjDup;
                    
                case Core.Data.DataType.Door:
                    var doorData = Core.EntityHelper.TryGetDoorDataCopy(geometry);
                    var newDoorObjDup = doorData.RecreateObject(geometry);
                    newDoorObjDup.ResetHBObjID(Core.Data.NewIdOption.ForceNew);
                    newDoorObjDup.ResetBoundaryCondition(false);
                    newDoorObjDup.SetDirectHost(ObjRef);
                    return newDoorObjDup;
                case Core.Data.DataType.Shade:
                    var dData = Core.EntityHelper.TryGetShadeDataCopy(geometry);
                    var newDObj = dData.RecreateObject(geometry);
                    newDObj.ResetHBObjID(Core.Data.NewIdOption.ForceNew);
                    newDObj.SetDirectHost(ObjRef);
                    return newDObj;
                default:
                    throw new ArgumentException($"{dataType} is not supported");
            }

        }


        /// <summary>
        /// Only deletes the object quietly; CheckCopiedObjs uses it for hosted elements, whose
        /// copies come from their host.
        /// </summary>
        private void Recreate(RhinoObject obj, RhinoDoc doc)
        {
            doc.Objects.Delete(obj.Id, true);
        }

        /// <summary>
        /// The child list is empty when room recreation fails, so callers can add it either way.
        /// </summary>
        internal static bool Recreate(RhinoObject obj, out RoomObject newRoomObj,
            out List<HoneybeeBrepObject> chdObjs, Transform t)
        {
            chdObjs = new List<HoneybeeBrepObject>();
            var isValid = RoomObject.Recreate(obj, out RoomObject newObj, t, out var newChdObjs);
            newRoomObj = newObj;
            if (!isValid) return false;
            chdObjs = newChdObjs;
            return true;
        }

        /// <summary>
        /// Adds the recreated children before replacing the face, and reports the result of the
        /// document replacement.
        /// </summary>
        private bool Recreate(RhinoObject obj, out OrphanedFaceObject newFaceObj, Transform t, RhinoDoc doc)
        {
            var isValid = OrphanedFaceObject.Recreate(obj, out OrphanedFaceObject newObj, t, out var newChdObjs);
            newFaceObj = newObj;
            if (!isValid) return false;
            foreach (var item in newChdObjs)
            {
                doc.Objects.AddRhinoObject(item);
            }

            isValid = doc.Objects.Replace(new ObjRef(obj.Id), newObj);
            return isValid;
        }

        private bool Recreate(RhinoObject obj, out DoorObject newDoorObj, Transform t, RhinoDoc doc)
        {
            var isValid = DoorObject.Recreate(obj, out DoorObject newObj, t, out var newChdObjs);
            newDoorObj = newObj;
            if (!isValid) return false;
            foreach (var item in newChdObjs)
            {
                doc.Objects.AddRhinoObject(item);
            }

            isValid = doc.Objects.Replace(new ObjRef(obj.Id), newObj);
            return isValid;
        }

        private bool Recreate(RhinoObject obj, out ApertureObject newAptObj, Transform t, RhinoDoc doc)
        {
            var isValid = ApertureObject.Recreate(obj, out ApertureObject newObj, t, out var newChdObjs);
            newAptObj = newObj;
            if (!isValid) return false;
            foreach (var item in newChdObjs)
            {
                doc.Objects.AddRhinoObject(item);
            }

            isValid = doc.Objects.Replace(new ObjRef(obj.Id), newObj);
            return isValid;
        }

        /// <summary>
        /// Rebuilds the shade without the transform and replaces it in the document; the result is
        /// the success of both steps.
        /// </summary>
        private bool Recreate(RhinoObject obj, out ShadeObject newShadeObj, RhinoDoc doc, Transform t)
        {
            var isValid = ShadeObject.Recreate(obj, out ShadeObject newObj);
            newShadeObj = newObj;
            if (!isValid) return false;

            isValid = doc.Objects.Replace(new ObjRef(obj.Id), newObj);
            return isValid;
        }

        /// <summary>
        /// Rebuilds the sensor grid through its own Recreate with the flag set to true, then
        /// replaces it in the document.
        /// </summary>
        private bool Recreate(RhinoObject obj, out SensorGridObject newSensorGridObj, Transform t, RhinoDoc doc)
        {
            var isSupported = SensorGridObject.Recreate(obj, out SensorGridObject newObj, true);
            newSensorGridObj = newObj;
            if (!isSupported) return false;
            isSupported = doc.Objects.Replace(new ObjRef(obj.Id), newObj);
            return isSupported;
        }

        private bool Recreate(RhinoObject obj, out ViewObject newViewObj, RhinoDoc doc)
        {
            var isSupported = ViewObject.Recreate(obj, out ViewObject newObj, true);
            newViewObj = newObj;
            if (!isSupported) return false;
            isSupported = doc.Objects.Replace(new ObjRef(obj.Id), newObj);
            return isSupported;
        }

        /// <summary>
        /// These static overloads only rebuild a typed object from the data on the brep and do not
        /// touch the document; callers replace it themselves.
        /// </summary>
        internal static void Recreate(BrepObject obj, out RoomObject newObj)
        {
            var geom = obj.BrepGeometry;
            var data = Core.EntityHelper.TryGetRoomDataCopy(geom);
            newObj = data.RecreateObject(geom);
        }

        internal static void Recreate(BrepObject obj, out OrphanedFaceObject newObj)
        {
            var geom = obj.BrepGeometry;
            var data = Core.EntityHelper.TryGetFaceDataCopy(geom);
            newObj = data.RecreateObject(geom);
        }

        internal static void Recreate(BrepObject obj, out DoorObject newObj)
        {
            var geom = obj.BrepGeometry;
            var data = Core.EntityHelper.TryGetDoorDataCopy(geom);
            newObj = data.RecreateObject(geom);
        }

        internal static void Recreate(BrepObject obj, out ApertureObject newObj)
        {
            var geom = obj.BrepGeometry;
            var data = Core.EntityHelper.TryGetApertureDataCopy(geom);
            newObj = data.RecreateObject(geom);
        }

        internal static void Recreate(BrepObject obj, out ShadeObject newObj)
        {
            var geom = obj.BrepGeometry;
            var data = Core.EntityHelper.TryGetShadeDataCopy(geom);
            newObj = data.RecreateObject(geom);
        }

        #endregion
    }
}
