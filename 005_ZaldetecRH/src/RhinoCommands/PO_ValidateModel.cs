/*
 * Validates the Honeybee model built from the current document, either the whole model or only the
 * selection, by writing it to a temporary .hbjson file and passing that path to
 * Utility.ValidateModel. A valid model closes the shared error dialog and shows a success message.
 * An invalid model with a report fills the shared Dialog_Error and passes it two callbacks.
 * ShowErrorGeometry selects and zooms to the offending objects, and ReValidate reruns this command
 * by name. Objects are located first through HBIDGuidMap, which maps Honeybee identifiers to Rhino
 * object guids. If that fails, all document objects of the matching class are scanned and compared
 * by Data.Identifier, and room-hosted faces are found as brep faces of their room.
 */
using Core;
using HoneybeeSchema;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.UI;
using System;
using System.IO;
using System.Linq;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_ValidateModel : Command
    {
        public PO_ValidateModel()
        {
            Instance = this;
        }

        public static PO_ValidateModel Instance { get; private set; }

        public override string EnglishName => "PO_ValidateModel";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                bool validateSelectedOnly = false;
                // The return value of GetBool is not checked. The command goes on with whatever
                // validateSelectedOnly holds, which is false unless the user picked "Yes".
                RhinoGet.GetBool("ValidateSelected", true, "No", "Yes", ref validateSelectedOnly);

                var model = ModelEntity.CurrentModel;
                var hbmodel = model.GetHBModel(validateSelectedOnly);
                if (hbmodel == null) throw new ArgumentNullException("Input model");

                // Unlike the upload command, this keeps the full document name with its extension.
                // For example, "house.3dm" becomes "house.3dm.hbjson" in the temp folder.
                var name = doc.Name ?? Path.GetRandomFileName();
                var fn = Path.Combine(Path.GetTempPath(), name + ".hbjson");

                if (File.Exists(fn))
                    File.Delete(fn);

                using (StreamWriter outputFile = new StreamWriter(fn))
                {
                    string json = hbmodel.ToJson();
                    outputFile.Write(json);
                }

                var isValid = Utility.ValidateModel(fn, out HoneybeeSchema.ValidationReport report);
                // Dialog_Error.Instance is one shared dialog. A valid result closes it, so an
                // error list left from an earlier run does not stay open.
                var ui = Honeybee.UI.Dialog_Error.Instance;
                if (isValid)
                {
                    ui.Close();
                    Utility.ShowMessage("Congratulations, your model is valid!");
                    return Result.Success;
                }


                if (report != null)
                {
                    // Update receives the report and both callbacks. The dialog calls back into
                    // ShowErrorGeometry to locate errors and into ReValidate to rerun the whole
                    // command.
                    ui.Update(report, ShowErrorGeometry, ReValidate);
                    // showing dialog is more user friendly!
                    ui.ShowModal(RhinoEtoApp.MainWindow);
                    return Result.Success;
                }

                // The file path is included so the written JSON can be inspected when the
                // validator gave no report.
                Utility.ShowMessage("Invalid model, but there is no report!\n" + fn);
                return Result.Failure;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }

        /// <summary>
        /// First clears the current selection. It then keeps only the first error for each
        /// ElementId, selects each error's object and unions their bounding boxes. The active
        /// viewport is zoomed and centred only if the union is valid. If no object was found, the
        /// box stays BoundingBox.Empty and the view is left as it was.
        /// </summary>
        static void ShowErrorGeometry(System.Collections.Generic.IEnumerable<HoneybeeSchema.ValidationError> errs, bool showParent = false)
        {
            var doc = RhinoDoc.ActiveDoc;
            doc.Objects.UnselectAll(false);

            var grouped = errs.GroupBy(_ => _.ElementId).Select(_ => _.FirstOrDefault());

            Rhino.Geometry.BoundingBox box = BoundingBox.Empty;
            foreach (var err in grouped)
            {
                var b = ShowErrorGeometry(err, showParent);
                box.Union(b);
            }

            if (box.IsValid)
            {
                var vp = doc.Views.ActiveView.ActiveViewport;
                vp.ZoomBoundingBox(box);
                vp.SetCameraTarget(box.Center, true);
            }
        }

        /// <summary>
        /// Locates and selects the object behind one error and returns its bounding box. Any
        /// exception, such as an unknown type or a missing host room, is swallowed and turns into
        /// BoundingBox.Empty, so one unlocatable element does not stop the others from being shown.
        /// </summary>
        private static BoundingBox ShowErrorGeometry(HoneybeeSchema.ValidationError err, bool showParent = false)
        {
            try
            {
                var type = err.ElementType;
                string elementID = err.ElementId;
                var id = elementID;
                var pType = ParentTypes.Aperture;

                // The last entry of TopParents is preferred. When there are no top parents, the
                // last entry of Parents is used. When a parent exists, id and pType take the
                // parent's values.
                var parent = err.TopParents?.LastOrDefault();
                bool hasParents = parent != null;
                if (!hasParents)
                    parent = err.Parents?.LastOrDefault();

                hasParents = parent != null;
                if (hasParents)
                {
                    id = parent.Id;
                    pType = parent.ParentType;
                }

                var doc = RhinoDoc.ActiveDoc;
                var model = ModelEntity.CurrentModel;

                Guid parentGuid = Guid.Empty;
                Rhino.DocObjects.RhinoObject parentObject = null;
                // With showParent set, the parent object is selected in place of the erroneous
                // element itself.
                if (hasParents && showParent)
                {
                    if (model.HBIDGuidMap.TryGetValue(parent.Id, out var pg))
                        parentGuid = pg;
                    parentObject = ShowParent(doc, model, parent);
                    return SelectObj(parentObject);
                }

                // A face that has a parent lives inside a room's brep. The room is looked up
                // through id, which holds the parent's identifier at this point.
                if (type == ObjectTypes.Face && hasParents)

                {
                    // find the subface!
                    model.HBIDGuidMap.TryGetValue(id, out parentGuid);
                    var room = new Rhino.DocObjects.ObjRef(parentGuid).Object() as Core.Objects.RoomObject;
                    if (room == null)
                    {
                        throw new ArgumentException($"Failed to find the host Room {parent.Name}[{parent.Id}] for Face {err.ElementName}[{err.ElementId}]");
                    }

                    // Each brep face carries Honeybee face data. The first face whose copied data
                    // identifier matches the error's element id is the one selected.
                    var subface = room.BrepGeometry.Faces.FirstOrDefault(
                        _ => EntityHelper.TryGetFaceDataCopy(_).Identifier == elementID);

                    if (subface == null) throw new ArgumentException($"Failed to find the Face {err.ElementName}[{err.ElementId}]");

                    return SelectObj(room, subface);
                }

                // With no parent, the element is expected to be a top-level object mapped directly
                // in HBIDGuidMap. A missing key leaves parentGuid as Guid.Empty, which the check
                // below skips.
                model.HBIDGuidMap.TryGetValue(elementID, out parentGuid);
                if (parentGuid != Guid.Empty)
                {
                    // it's rooom or orphaned face
                    var r = new Rhino.DocObjects.ObjRef(parentGuid).Object();
                    return SelectObj(r);
                }

                // This is the fallback when the id is not in the map. It scans the document for
                // objects of the class that matches the element type and takes the first whose
                // Data.Identifier equals the element id. A null result yields an empty box.
                var filter = new Rhino.DocObjects.ObjectEnumeratorSettings();
                // find non-root object
                switch (type)
                {
                    case ObjectTypes.Shade:
                        filter.ClassTypeFilter = typeof(Core.Objects.ShadeObject);
                        var s = doc.Objects?.FindByFilter(filter)?
                            .OfType<Core.Objects.ShadeObject>()?
                            .FirstOrDefault(_ => _.Data.Identifier == elementID);
                        return SelectObj(s);
                    case ObjectTypes.Aperture:
                        filter.ClassTypeFilter = typeof(Core.Objects.ApertureObject);
                        var a = doc.Objects?.FindByFilter(filter)?
                            .OfType<Core.Objects.ApertureObject>()?
                            .FirstOrDefault(_ => _.Data.Identifier == elementID);
                        return SelectObj(a);
                    case ObjectTypes.Door:
                        filter.ClassTypeFilter = typeof(Core.Objects.DoorObject);
                        var d = doc.Objects?.FindByFilter(filter)?
                            .OfType<Core.Objects.DoorObject>()?
                            .FirstOrDefault(_ => _.Data.Identifier == elementID);
                        return SelectObj(d);
                    case ObjectTypes.Face:
                        filter.ClassTypeFilter = typeof(Core.Objects.OrphanedFaceObject);
                        var f = doc.Objects?.FindByFilter(filter)?
                            .OfType<Core.Objects.OrphanedFaceObject>()?
                            .FirstOrDefault(_ => _.Data.Identifier == elementID);
                        return SelectObj(f);
                    case ObjectTypes.Room:
                        filter.ClassTypeFilter = typeof(Core.Objects.RoomObject);
                        var r = doc.Objects?.FindByFilter(filter)?
                            .OfType<Core.Objects.RoomObject>()?
                            .FirstOrDefault(_ => _.Data.Identifier == elementID);
                        return SelectObj(r);
                    case ObjectTypes.SensorGrid:
                        filter.ClassTypeFilter = typeof(Core.Objects.SensorGridObject);
                        var sg = doc.Objects?.FindByFilter(filter)?
                            .OfType<Core.Objects.SensorGridObject>()?
                            .FirstOrDefault(_ => _.Data.Identifier == elementID);
                        return SelectObj(sg);
                    case ObjectTypes.View:
                        filter.ClassTypeFilter = typeof(Core.Objects.ViewObject);
                        var v = doc.Objects?.FindByFilter(filter)?
                            .OfType<Core.Objects.ViewObject>()?
                             .FirstOrDefault(_ => _.Data.Identifier == elementID);
                        return SelectObj(v);

                    // Non-geometric types have no document object to select. Throwing here ends in
                    // the catch, which returns an empty box.
                    case ObjectTypes.Program:
                    case ObjectTypes.ModelOptions:
                    case ObjectTypes.QuantitativeMetric:
                    case ObjectTypes.Model:
                    case ObjectTypes.HoneybeeObject:
                    case ObjectTypes.InternalMaterial:
                    case ObjectTypes.End:
                    case ObjectTypes.RoomProperties:
                    case ObjectTypes.PlenumProperties:
                    case ObjectTypes.AirboxProperties:
                        throw new ArgumentException($"{type} is not a geometry which cannot be selected and shown!");

                    // Types not listed above also throw, and the catch turns them into an empty
                    // box.
                    default:
                        throw new ArgumentException($"{parent.ParentType} is not supported, please contact the developer!");
                }
            }
            catch (Exception)
            {
                return BoundingBox.Empty;
            }

        }

        /// <summary>
        /// Runs PO_ValidateModel again by its command name, which prompts again and rebuilds the
        /// report. The command result is ignored.
        /// </summary>
        private static void ReValidate()
        {
            var cmdResult = RhinoApp.ExecuteCommand(RhinoDoc.ActiveDoc, "PO_ValidateModel");
        }

        /// <summary>
        /// Finds the Rhino object for a validation parent. It tries HBIDGuidMap first and then
        /// scans the document by ParentType. Only aperture, door, face and room parents are
        /// handled; other types throw, and the caller's try turns that into an empty box.
        /// </summary>
        static Rhino.DocObjects.RhinoObject ShowParent(RhinoDoc doc, ModelEntity model, ValidationParent parent)
        {
            var filter = new Rhino.DocObjects.ObjectEnumeratorSettings();

            Rhino.DocObjects.RhinoObject parentObject = null;
            if (model.HBIDGuidMap.TryGetValue(parent.Id, out Guid parentGuid))
            {
                if (parentGuid != Guid.Empty)
                {
                    var r = new Rhino.DocObjects.ObjRef(parentGuid);
                    return r.Object();
                }
            }
                // find non-root object
                switch (parent.ParentType)
            {
                case ParentTypes.Aperture:
                    filter.ClassTypeFilter = typeof(Core.Objects.ApertureObject);
                    parentObject = doc.Objects?.FindByFilter(filter)?
                        .OfType<Core.Objects.ApertureObject>()?
                        .FirstOrDefault(_ => _.Data.Identifier == parent.Id);
                    break;
                case ParentTypes.Door:
                    filter.ClassTypeFilter = typeof(Core.Objects.DoorObject);
                    parentObject = doc.Objects?.FindByFilter(filter)?
                       .OfType<Core.Objects.DoorObject>()?
                       .FirstOrDefault(_ => _.Data.Identifier == parent.Id);
                    break;
                case ParentTypes.Face:
                    filter.ClassTypeFilter = typeof(Core.Objects.OrphanedFaceObject);
                    parentObject = doc.Objects?.FindByFilter(filter)?
                       .OfType<Core.Objects.OrphanedFaceObject>()?
                       .FirstOrDefault(_ => _.Data.Identifier == parent.Id);
                    break;

                case ParentTypes.Room:
                    filter.ClassTypeFilter = typeof(Core.Objects.RoomObject);
                    parentObject = doc.Objects?.FindByFilter(filter)?
                        .OfType<Core.Objects.RoomObject>()?
                       .FirstOrDefault(_ => _.Data.Identifier == parent.Id);
                    break;

                default:
                    throw new ArgumentException($"{parent.ParentType} is not supported, please contact the developer!");
            }

            return parentObject;
        }

        /// <summary>
        /// Returns BoundingBox.Empty for null, so callers can union the result without checking.
        /// The Select flags turn selection on with highlight sync and persistent selection,
        /// ignoring grips, layer locking and layer visibility.
        /// </summary>
        static Rhino.Geometry.BoundingBox SelectObj(Rhino.DocObjects.RhinoObject obj)
        {
            if (obj == null) return BoundingBox.Empty;

            obj.Select(true, true, false, true, true, true);

            // GetBoundingBox(false) gives a quick, possibly loose box, which is enough for
            // zooming.
            return obj.Geometry.GetBoundingBox(false);
        }

        /// <summary>
        /// Selects only the brep face component inside the room, not the whole room, and returns
        /// that face's box.
        /// </summary>
        static Rhino.Geometry.BoundingBox SelectObj(Core.Objects.RoomObject obj, BrepFace subface)
        {
            if (obj == null) return BoundingBox.Empty;

            obj.SelectSubObject(subface.ComponentIndex(), true, true, true);

            return subface.GetBoundingBox(false);
        }

        /// <summary>
        /// Returns true for the seven types that have document objects and false for the ten
        /// non-geometric types. Any other type throws ArgumentException.
        /// </summary>
        static bool IsGeometryType(ObjectTypes type)
        {
            switch (type)
            {
                case ObjectTypes.Shade:
                case ObjectTypes.Aperture:
                case ObjectTypes.Door:
                case ObjectTypes.Face:
                case ObjectTypes.Room:
                case ObjectTypes.SensorGrid:
                case ObjectTypes.View:
                    return true;
                case ObjectTypes.Program:
                case ObjectTypes.ModelOptions:
                case ObjectTypes.QuantitativeMetric:
                case ObjectTypes.Model:
                case ObjectTypes.HoneybeeObject:
                case ObjectTypes.InternalMaterial:
                case ObjectTypes.End:
                case ObjectTypes.RoomProperties:
                case ObjectTypes.PlenumProperties:
                case ObjectTypes.AirboxProperties:
                    return false;
                default:
                    throw new ArgumentException($"{type} is not supported, please contact developers!");
            }
        }
    }
}
