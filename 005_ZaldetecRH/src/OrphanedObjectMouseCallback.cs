/*
 * Runs an in-place editing mode for a Honeybee host object (room, orphaned face, aperture or door)
 * in Rhino. A double click on the header band drawn by DoubleClickHBHost leaves the mode; any
 * other double click tries to enter it for the current selection. Entering takes the host plus its
 * selected children as the editing set, locks every other visible, unlocked, unselected object,
 * turns on single-select mode, hooks Rhino events, and keeps duplicates of the host and its child
 * surfaces with their attributes. While editing, Show, Hide, Lock and Unlock changes to objects
 * outside the editing set are reverted. Leaving reconciles the room data, can restore the
 * duplicates, unlocks what was locked and resets the shared static state.
 */
using HoneybeeSchema;
using Core;
using Core.Objects;
using Core.Render;

using Point = System.Drawing.Point;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.UI;
using Rhino.Input.Custom;
using Rhino.Geometry;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Zaldetec.RH
{
    public class OrphanedObjectMouseCallback : MouseCallback
    {
        #region Properties
        /// <summary>
        /// Objects locked on entry; only these are unlocked on exit.
        /// </summary>
        private static List<RhinoObject> _greiedOutObjs = new List<RhinoObject>();
        /// <summary>
        /// Guid.Empty means no editing session, and IsEditing reads exactly that.
        /// </summary>
        private static Guid _editingObjID = Guid.Empty;
        /// <summary>
        /// Ids whose attribute changes are kept during Show, Hide, Lock or Unlock while editing.
        /// </summary>
        static internal List<Guid> _editingObjIDs = new List<Guid>();

        internal static List<Guid> EditingObjs => _editingObjIDs;
        internal static Guid EditingObj => _editingObjID;
        internal static RhinoObject EditingRhinoObj => _editingRhinoObj;
        internal static bool IsEditing => !_editingObjID.Equals(Guid.Empty);
        public static HoneybeeObject CurrentHBData { get; private set; }

        private static DoubleClickHBHost _displayConduit = new DoubleClickHBHost();
        private static RhinoObject _editingRhinoObj;
        /// <summary>
        /// Duplicates with their attributes, put back into the document only when the user confirms
        /// removing an emptied room.
        /// </summary>
        private static List<(HoneybeeBrepObject, ObjectAttributes)> _originalObjCopy = new List<(HoneybeeBrepObject, ObjectAttributes)>();
        /// <summary>
        /// True only between the start of a Show, Hide, Lock or Unlock command and the end of any
        /// command.
        /// </summary>
        private static bool _isChangingAttributes;
        private static List<Guid> _updatedObjIDs;
        #endregion

        #region Interface defaults
        protected override void OnMouseDoubleClick(MouseCallbackEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            // The header rectangle comes from the last foreground draw; before any draw it is
            // empty and contains no point.
            bool isWithinExitBtn = DoubleClickHBHost.IsWithinExitButton(e.ViewportPoint);
            if (isWithinExitBtn)
                ExitEditing();
            else
                // Then only single object are selected.
                EnableEditingMode();

            e.View.Document.Views.Redraw();
        }
        #endregion

        #region Public static functions
        public static void EnableEditingMode()
        {
            var doc = RhinoDoc.ActiveDoc;
            var curSelObjs = doc.Objects.GetSelectedObjects(false, false).ToList();

            // Only lock the selected group that doesn't contain the top solid brep (only contain the surfaces)
            var selectedObjIds = curSelObjs.Select(c => c.Id).ToList();

            // Only the top object of the first host-brep object in the selection is used; nothing
            // happens if it is missing or is not a host-brep object.
            var topGeo = curSelObjs.OfType<HostBrepObject>()
                .Select(c => c.TopObj).FirstOrDefault();
            var host = topGeo?.Object() as HostBrepObject;
            if (topGeo == null || host == null) return;

            // A running session or an active single-selection mode stops entry before any state is
            // changed.
            if (_editingObjID != Guid.Empty) return;
            if (Setting.IsSingleSelectionMode) return;

            _displayConduit.Enabled = true;
            Setting.SetSingleSelectMode(true);

            _editingObjID = topGeo.ObjectId;
            _editingRhinoObj = host;

            var childObjIDs = host.ChildObjects.Select(c => c.ObjectId);
            // For example, selection {A, B, X}, host children {A, B, C} and host H give {A, B, H};
            // Distinct drops H if it was already selected.
            _editingObjIDs = selectedObjIds.Where(c => childObjIDs.Contains(c)).ToList();
            _editingObjIDs.Add(_editingObjID);
            _editingObjIDs = _editingObjIDs.Distinct().ToList();


            // I can't lock the group because it will unlock when I select the obj
            _greiedOutObjs = doc.Objects.Where(c =>
                        !c.IsHidden && !c.IsLocked && (c.IsSelected(true) == 0)).ToList();
            // Only objects that were unlocked on entry are recorded and locked, so objects the
            // user had already locked stay locked after exit.
            foreach (var g in _greiedOutObjs)
            {
                doc.Objects.Lock(g, true);
            }

            // HookRhinoEvents unhooks first, so entering again does not attach the handlers twice.
            HookRhinoEvents();
            GlobalRenderer.ClearMeshCache();

            List<HoneybeeBrepObject> objTobeEdited = new List<HoneybeeBrepObject>();

            // Collect the edited object and its child surfaces, so that a copy of them (with their data)
            // can be restored later.
            switch (host) {
                // The Honeybee copy stored here is what ExitGroupEntity later compares with the
                // room still in the document.
                case RoomObject room:
                    objTobeEdited.Add(room);
                    var allChildObj = room.ChildObjects.Select(c => c.Object()).OfType<HoneybeeBrepObject>();
                    objTobeEdited.AddRange(allChildObj);
                    CurrentHBData = room.Data.HBObjectCopy;
                    break;
                case OrphanedFaceObject orphanedFaceObject:
                    objTobeEdited.Add(orphanedFaceObject);
                    allChildObj = orphanedFaceObject.ChildObjects.Select(c => c.Object()).OfType<HoneybeeBrepObject>();
                    objTobeEdited.AddRange(allChildObj);
                    CurrentHBData = orphanedFaceObject.Data.HBObjectCopy;
                    break;
                case ApertureObject apertureObject:
                    objTobeEdited.Add(apertureObject);
                    allChildObj = apertureObject.ChildObjects.Select(c => c.Object()).OfType<HoneybeeBrepObject>();
                    objTobeEdited.AddRange(allChildObj);
                    CurrentHBData = apertureObject.Data.HBObjectCopy;
                    break;
                case DoorObject doorObject:
                    objTobeEdited.Add(doorObject);
                    allChildObj = doorObject.ChildObjects.Select(c => c.Object()).OfType<HoneybeeBrepObject>();
                    objTobeEdited.AddRange(allChildObj);
                    CurrentHBData = doorObject.Data.HBObjectCopy;
                    break;
            }

            // DuplicateObjs gives each copy the original's Id, so restored copies take back the
            // same ids.
            _originalObjCopy = objTobeEdited
                .Select(c => (DuplicateObjs(c), (c as RhinoObject).Attributes.Duplicate())).ToList();
        }

        /// <summary>
        /// Returns null for any type outside the five listed.
        /// </summary>
        private static HoneybeeBrepObject DuplicateObjs(HoneybeeBrepObject obj)
        {
            HoneybeeBrepObject newObj = null;
            switch (obj)
            {
                case RoomObject rm:
                    newObj = (rm.DuplicateRoomObject());
                    newObj.Id = rm.Id;
                    break;
                case OrphanedFaceObject oFace:
                    newObj = (oFace.DuplicateOrphanedFaceObject());
                    newObj.Id = oFace.Id;
                    break;
                case ApertureObject aperture:
                    newObj = (aperture.DuplicateApertureObject());
                    newObj.Id = aperture.Id;
                    break;
                case DoorObject door:
                    newObj = (door.DuplicateDoorObject());
                    newObj.Id = door.Id;
                    break;
                case ShadeObject shade:
                    newObj = (shade.DuplicateShadeObject());
                    newObj.Id = shade.Id;
                    break;
            }
            return newObj;
        }

        public static void ExitEditing()
        {
            ExitGroupEntity(RhinoDoc.ActiveDoc);
        }

        private static void ExitGroupEntity(RhinoDoc doc)
        {
            // Handlers are detached before the IsEditing check, so calling this outside a session
            // still unhooks them.
            UnhookRhinoEvents();
            if (!IsEditing) return;
            if (doc == null) return;

            var hbData = CurrentHBData;

            // Ask user if they want to delete the entire room that they deleted all the surfaces.
            if (hbData is HoneybeeSchema.Room room)
            {
                var oe = new ObjectEnumeratorSettings();
                oe.ClassTypeFilter = typeof(HoneybeeBrepObject);
                oe.ObjectTypeFilter = ObjectType.Brep;
                oe.LockedObjects = false;
                // Locked objects are left out, so the objects locked on entry do not appear in
                // this list.
                var objs = doc.Objects.GetObjectList(oe).OfType<HoneybeeBrepObject>().ToList();

                var curRoom = objs.OfType<RoomObject>().FirstOrDefault();
                if (curRoom == null)
                {
                    // After delete all room surfaces, so there is no room obj in doc, need to let users make a selection to delete the whole room.
                    var answer = CheckIfExitEditingMode(doc, objs);
                    // When the user declines, the method returns early: the editing state and the
                    // locks set on entry are left in place.
                    if (!answer) return;
                }
                else if (curRoom.Data.Identifier != room.Identifier)
                {
                    // After deleted some faces, then still have the room obj but wih less surfaces
                    curRoom.UpdateHBObjectProperty(room);

                    // Captured before ResetEditingState clears the field; undo deletes this
                    // original room from the model and redo adds it back.
                    var originalRm = _editingRhinoObj;
                    ResetEditingState();
                    void OnUndo() => ModelEntity.CurrentModel.Delete(new List<RhinoObject> { originalRm });
                    void OnRedo() => ModelEntity.CurrentModel.Add(new List<RhinoObject> { originalRm });

                    ModelEntity.CurrentModel.Add(doc, new List<RoomObject> { curRoom }, OnUndo, OnRedo);
                }
            }

            try
            {
                // Runs in every path that gets this far; in the room-update branch it runs a
                // second time.
                ResetEditingState();

                // The finally block clears the locked list and redraws even if unlocking throws.
                foreach (var o in _greiedOutObjs)
                {
                    doc.Objects.Unlock(o, true);
                }
            }
            finally
            {
                // clear all the greyedObj
                _greiedOutObjs.Clear();
                GlobalRenderer.ClearMeshCache();
                doc.Views.Redraw();
            }
        }

        private static bool CheckIfExitEditingMode(RhinoDoc doc, IEnumerable<HoneybeeBrepObject> objTobeDelted)
        {
            var result = Dialogs.ShowMessage(
                "It seems that you have removed the room. Do you want to exit editing mode without editing the room?",
                "Error",
                ShowMessageButton.YesNo,
                ShowMessageIcon.Error
            );
            // Yes removes the remaining objects from both the model and the document, then puts
            // back every stored duplicate.
            if (result == ShowMessageResult.Yes)
            {
                // Delete the HB cache in document
                ModelEntity.CurrentModel.Delete(objTobeDelted);
                // Delete Rhino obj in Rhino doc
                foreach (var objT in objTobeDelted)
                {
                    ObjRef objRef = new ObjRef(objT.Id);
                    doc.Objects.Delete(objRef, true, true);
                }

                // redraw all the queued objs
                var objTobeRedrawed = _originalObjCopy.Select(c => c.Item1).Where(c => c.IsTopHost).ToList();

                foreach (var (obj, attr) in _originalObjCopy)
                {
                    doc.Objects.AddRhinoObject(obj);
                    // Attributes are set after the object is added and then committed.
                    obj.Attributes = attr;
                    obj.CommitChanges();
                }

                ModelEntity.CurrentModel.Add(objTobeRedrawed);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the session id, host, Honeybee data, conduit and stored copies; locked objects
        /// are not touched here.
        /// </summary>
        internal static void ResetEditingState()
        {
            Setting.SetRoomSelectMode(false);
            _editingObjID = Guid.Empty;
            _editingRhinoObj = null;
            CurrentHBData = null;
            _displayConduit.Enabled = false;
            _originalObjCopy = new List<(HoneybeeBrepObject, ObjectAttributes)>();
        }

        #endregion

        #region Rhino document events
        private static void HookRhinoEvents()
        {
            UnhookRhinoEvents();
            RhinoDoc.ModifyObjectAttributes += RhinoDoc_ModifyObjectAttributes;
            Command.BeginCommand += Command_BeginCommand;
            Command.EndCommand += Command_EndCommand;
        }

        private static void UnhookRhinoEvents()
        {
            RhinoDoc.ModifyObjectAttributes -= RhinoDoc_ModifyObjectAttributes;
            Command.BeginCommand -= Command_BeginCommand;
            Command.EndCommand -= Command_EndCommand;
        }

        /// <summary>
        /// This ensures the rhino hide/show and lock/unlock functions work well while editing
        /// Note: Lock function doesn't restore to the previous lock state after exiting the group editing mode.
        /// </summary>
        private static void RhinoDoc_ModifyObjectAttributes(object sender, RhinoModifyObjectAttributesEventArgs e)
        {
            // Outside a watched command every attribute change is left alone.
            if (!_isChangingAttributes) return;

            var id = e.RhinoObject.Id;
            bool isSelected = _updatedObjIDs.Contains(id);
            // Example: hiding an object outside the editing set puts back its old attributes, so
            // it stays visible.
            if (!_editingObjIDs.Contains(id) && !isSelected)
            {
                // if object is not selected between begin command and end command
                // reset the state back to the original
                // note: this is restricted to editing group
                e.RhinoObject.Attributes = e.OldAttributes;
                // Recording the id makes isSelected true for any later event on this object in the
                // same command, so it is not reverted again.
                _updatedObjIDs.Add(id);
                e.RhinoObject.CommitChanges();
            }
        }

        /// <summary>
        /// This is a patch on Rhino3d to get it to work with
        /// hiding, showing, locking, unlocking
        /// </summary>
        private static void Command_BeginCommand(object sender, CommandEventArgs e)
        {
            var isShow = e.CommandEnglishName == "Show";
            var isHide = e.CommandEnglishName == "Hide";
            var isLock = e.CommandEnglishName == "Lock";
            var isUnLock = e.CommandEnglishName == "Unlock";
            if (isShow || isHide || isLock || isUnLock)
            {
                // Each watched command starts with an empty record of reverted ids.
                _updatedObjIDs = new List<Guid>();
                _isChangingAttributes = true;
            }
            else
                _isChangingAttributes = false;
        }

        private static void Command_EndCommand(object sender, CommandEventArgs e)
        {
            // Any command ending turns watching off, not only the watched ones.
            _isChangingAttributes = false;
        }

        #endregion

    }
    /// <summary>
    /// Display conduit that, once enabled, washes out the viewport and draws the exit header.
    /// </summary>
    public class DoubleClickHBHost : DisplayConduit
    {
        #region Rhino interface overrides
        /// <summary>
        /// Static, so it holds the header of whichever view drew last and is shared by every view.
        /// </summary>
        static Rectangle _headerBounds;

        public DoubleClickHBHost()
        {
        }

        protected override void PreDrawObjects(DrawEventArgs e)
        {
            base.PreDrawObjects(e);
            // Grey out other selected objects
            var rectangle = e.Viewport.Bounds;
            var pen = Color.FromArgb(125, Color.White);
            var col = Color.White;
            // Stroke white at width 2 and fill white at alpha 125 over the whole viewport, drawn
            // before the objects.
            e.Display.Draw2dRectangle(rectangle, col, 2, pen);
        }

        protected override void DrawForeground(DrawEventArgs e)
        {
            base.DrawForeground(e);
            var height = SystemFonts.DefaultFont.Height;
            // Integer division: a font height of 12 gives a gap of 1, a band 17 pixels high and
            // text centred 10 pixels below its top.
            var gap = height / 12;
            var rectangle = e.Viewport.Bounds;
            rectangle.Height = height + 5 * gap;
            _headerBounds = rectangle;
            e.Display.Draw2dRectangle(rectangle, Color.Transparent, 1, Color.FromArgb(230, 180, 60));
            e.Display.Draw2dText("Editing (Double click here to exit)", Color.Black, new Point2d(rectangle.Width / 2, rectangle.Top + height - 2 * gap), true, height);
        }
        #endregion

        #region Public methods
        public static bool IsWithinExitButton(Point pt)
        {
            return _headerBounds.Contains(pt);
        }
        #endregion
    }
}
