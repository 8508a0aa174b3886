/*
 * Turns selected surfaces and polysurfaces into orphaned opaque face objects, one planar face
 * object per source brep face. RunCommand checks the license, collects objects through a GetObject
 * loop that also reads a Property toggle, and drops any room objects from the selection.
 * ConvertToOrphanedFaces splits and planarizes the geometry and deletes the source objects. When
 * the toggle asked for custom properties, it passes the new faces through SetProperties, which
 * shows a face property dialog and returns edited copies plus an edited model property library.
 * The faces and the chosen library then go to the current model with undo and redo actions that
 * swap the library.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

using Core;
using Core.Objects;

namespace Zaldetec.RH.RhinoCommands
{
    /// <summary>Converts surfaces to honeybee OrphanedFace objects. Each face is converted to planar faces.</summary>
    public class PO_AddOpaqueFaces : Command
    {
        public PO_AddOpaqueFaces()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            _instance = this;
        }

        #region Singleton

        ///<summary>The only instance of this command.</summary>
        public static PO_AddOpaqueFaces Instance
        {
            get => _instance;
        }
        private static PO_AddOpaqueFaces _instance;

        #endregion

        #region RhinoCommand

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "PO_AddOpaqueFaces"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // test license first
            if(!Core.Utility.CheckIfLicensed(out string expMsg))
            {
                // The license helper supplies the message explaining the failure, and the command
                // stops before any selection prompt.
                RhinoApp.WriteLine(expMsg);
                return Result.Failure;
            }

            try
            {
                var objRefs = new List<ObjRef>();
                bool customProperty = false;

                using (var go = new GetObject())
                {
                    go.SetCommandPrompt("Select surfaces to convert to opaque faces");
                    // Breps, single surfaces and polysurfaces are accepted; sub-object selection
                    // is off, so a pick refers to a whole object, not one of its faces.
                    go.GeometryFilter = ObjectType.Brep | ObjectType.Surface | ObjectType.PolysrfFilter;
                    go.GroupSelect = false;
                    go.SubObjectSelect = false;
                    // These settings keep objects already chosen in the getter and selected in the
                    // viewport between repeated GetMultiple calls and after the getter closes, so
                    // re-prompting in the loop below does not lose them.
                    go.EnableClearObjectsOnEntry(false);
                    go.EnableUnselectObjectsOnExit(false);
                    go.DeselectAllBeforePostSelect = false;
                    // OptionToggle shows its first text for false and its second for true, so the
                    // initial value true shows Default; customProperty is the negation and becomes
                    // true only when the user switches the toggle to Custom.
                    var customize = new OptionToggle(true, "Custom", "Default");
                    var customOption = go.AddOptionToggle("Property", ref customize);
                    while (true)
                    {
                        // Perform the user's request and obtain the next input.
                        var go_res = go.GetMultiple(1, 0);
                        if (go_res == GetResult.Option)
                        {
                            var opt = go.Option();
                            if (opt == null)
                                continue;
                            // Choosing any option while the command runs from a script ends the
                            // whole command with Failure before the option is examined.
                            if (mode != RunMode.Interactive)
                            {
                                var msg = string.Format("Scriptable version of PO_AddOpaqueFaces command not implemented.");
                                RhinoApp.WriteLine(msg);
                                return Result.Failure;
                            }

                            if (opt.Index != customOption)
                                continue;
                            // Rhino has already flipped customize when the option comes back, so
                            // the flag is recomputed from its current value; toggling twice leaves
                            // it false again.
                            customProperty = !customize.CurrentValue;
                        }
                        else if (go_res == GetResult.Nothing) // user has selected some preselected objects and pressed ENTER
                        {
                            // With preselected objects, Enter switches preselection off and the
                            // loop prompts again for more picks; without them, Enter ends the
                            // loop.
                            if (go.ObjectsWerePreselected)
                            {
                                go.EnablePreSelect(false, true);
                                continue;
                            }
                            break;
                        }
                        else if (go_res == GetResult.Object)
                        {
                            break;
                        }
                        else
                        {
                            // Any other result, such as Escape, prints this message and ends the
                            // command with Result.Nothing.
                            RhinoApp.WriteLine("No planar surface is selected!");
                            return Result.Nothing;
                        }
                    }
                    // is empty?
                    if (go.Objects().Count() == 0)
                        return Result.Failure;
                    if (go.ObjectCount == 0)
                        return Result.Nothing;

                    // Room objects are excluded here, so a selection of only rooms reaches
                    // ConvertToOrphanedFaces as an empty list and the command still returns
                    // Success.
                    objRefs = go.Objects().Where(c => !(c.Object() is RoomObject)).ToList();
                }
                ConvertToOrphanedFaces(doc, objRefs, customProperty);
                return Result.Success;
            }
            catch (Exception ex)
            {
                // Any exception from selection, conversion or the dialog is shown to the user and
                // turned into Failure.
                Core.Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }

        #endregion

        /// <summary>
        /// Shows the face property dialog on copies of the faces' Honeybee data and on a duplicate
        /// of the library, so the inputs stay unchanged while the dialog edits. The returned faces
        /// are paired with objs by position through Zip, which stops at the shorter list; with 3
        /// faces in and 3 returned, each object gets the edited data at the same index.
        /// </summary>
        private static List<OrphanedFaceObject> SetProperties(
            HoneybeeSchema.ModelProperties lib, List<OrphanedFaceObject> objs,
            out HoneybeeSchema.ModelProperties updatedLib)
        {
            var faces = objs.Select(c => c.HBObjectCopy).ToList();
            var properties = lib.DuplicateModelProperties();
            updatedLib = lib;
            var dlg = new Honeybee.UI.Dialog_FaceProperty(properties, faces);
            var rc = dlg.ShowModal(Rhino.UI.RhinoEtoApp.MainWindow);
            // On cancel the original faces come back and updatedLib is lib, untouched by the
            // dialog.
            if (rc == null) return objs;
            updatedLib = properties;
            // update the face properties
            var pair = rc.Zip(objs, (hb, obj) => new { hb = hb, obj = obj });
            var updatedObjs = new List<OrphanedFaceObject>();
            foreach (var ta in pair)
            {
                // keep the Json but update the old one with modified data
                // this is more reliable than replacing everything since the application might modify
                // how the data is saved. Better to keep everything from the JSON that is not in the dialogue
                var newObj = ta.obj.DuplicateOrphanedFaceObject();
                newObj.UpdateHBObjectProperty(ta.hb);
                // The duplicate keeps the original object's Id, which is the fresh Guid assigned
                // in ConvertToOrphanedFaces.
                newObj.Id = ta.obj.Id;
                updatedObjs.Add(newObj);
            }
            return updatedObjs;
        }

        private static void ConvertToOrphanedFaces(RhinoDoc doc, IEnumerable<ObjRef> objs, bool customProperty)
        {
            int count = 0;
            // Both tolerances are read from RhinoDoc.ActiveDoc, not from the doc parameter, and
            // both feed ToAllPlaneFace.
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            double angleTolerance = RhinoDoc.ActiveDoc.ModelAngleToleranceDegrees;

            var newObjs = new List<OrphanedFaceObject>();
            foreach (ObjRef obj in objs)
            {
                // Objects whose converted brep is not valid are skipped and stay in the document.
                var brep = Brep.TryConvertBrep(obj.Geometry());
                if (!brep.IsValid) continue;
                // Each brep face becomes its own single-face brep, so a six-face box yields six
                // items and six orphaned faces; count ends as the total over all objects.
                var breps = brep.Faces.Select(f => f.DuplicateFace(false));
                foreach (var item in breps)
                {
                    // convert to planar surface
                    var conBrep = item.ToAllPlaneFace(tol, angleTolerance);
                    var conFace = new OrphanedFaceObject(conBrep);
                    // Each face gets a new identifier unrelated to the source object's Id, since
                    // the source is deleted below.
                    conFace.Id = Guid.NewGuid();
                    newObjs.Add(conFace);
                    count++;
                }

                // The source object is deleted quietly after its faces are built; the result of
                // the deletion is not checked.
                bool deleted = doc.Objects.Delete(obj, true, true);
            }

            var modelEntity = ModelEntity.CurrentModel;
            // libOld is a copy taken before any dialog; libNew stays equal to it unless the dialog
            // was confirmed, in which case it holds the edited copy.
            var libOld = modelEntity.HBModelProperties.DuplicateModelProperties();
            var libNew = libOld;
            if (customProperty)
            {
                newObjs = (SetProperties(
                    lib: libOld, objs: newObjs, out HoneybeeSchema.ModelProperties gp));
                libNew = gp;
            }
            // The closures capture both library copies, so undoing the addition restores the
            // library from before the command and redo reapplies the chosen one.
            Action redoAction = () => { modelEntity.SetModelProperty(libNew); };
            Action undoAction = () => { modelEntity.SetModelProperty(libOld); };

            modelEntity.Add<OrphanedFaceObject>(doc, newObjs, redoAction, undoAction);

            RhinoApp.WriteLine(string.Format("{0} orphaned opaque faces are added", count));
        }
    }
}
