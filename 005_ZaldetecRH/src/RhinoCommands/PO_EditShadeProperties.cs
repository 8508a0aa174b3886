/*
 * Lets the user pick Brep objects, keeps those that are ShadeObject, and edits their Honeybee
 * shade properties in a modal dialog. SetProperties edits duplicated shades against a duplicated
 * model-properties library. Shades that are their own top host are passed on directly. Any other
 * shade is first replaced in the document, and its top object is passed instead.
 * ModelEntity.CurrentModel.Update commits the objects, with redo and undo actions that switch
 * between the duplicated and the original library.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.UI;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input.Custom;

using Core;
using Core.Objects;
using Honeybee.UI;
using HoneybeeSchema;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_EditShadeProperties : Command
    {
        /// <summary>
        /// Overwritten on every construction, including through PO_SetShadeProperties, so Instance
        /// gives the last one built.
        /// </summary>
        static PO_EditShadeProperties _instance;
        public PO_EditShadeProperties()
        {
            _instance = this;
        }

        ///<summary>The only instance of the PO_EditShadeProperties command.</summary>
        public static PO_EditShadeProperties Instance
        {
            get { return _instance; }
        }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "PO_EditShadeProperties";

        /// <summary>
        /// Returns Failure for a license failure, a non-interactive run, a selection with no
        /// ShadeObject, or an exception. It returns the picker's result on an aborted selection and
        /// Success after the edit.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // license check
            string msg;
            if (!Utility.CheckIfLicensed(out msg))
            {
                RhinoApp.WriteLine(msg);
                return Result.Failure;
            }

            try
            {
                using (GetObject go = new GetObject())
                {
                    go.SetCommandPrompt("Select shades to set their properties");
                    go.GeometryFilter = ObjectType.Brep;

                    go.GetMultiple(1, 0);

                    if (go.CommandResult() != Result.Success)
                        return go.CommandResult();

                    if (go.ObjectCount == 0)
                        return Result.Cancel;

                    List<ShadeObject> shadeObjs;

                    // This check comes after selection, so scripted runs are still prompted before
                    // failing.
                    if (mode != RunMode.Interactive)
                    {
                        string str = string.Format($"Scriptable version of {EnglishName}" +
                                           $" command not implemented.");
                        RhinoApp.WriteLine(str);
                        return Result.Failure;
                    }

                    // Only ShadeObject survives this filter; other Breps are ignored.
                    shadeObjs = go.Objects().Select(c => c.Object()).OfType<ShadeObject>().ToList();

                    if (!shadeObjs.Any())
                    {
                        RhinoApp.WriteLine("No Shade was selected!");
                        return Result.Failure;
                    }

                    SetProperties(doc, shadeObjs);

                    doc.Views.Redraw();

                    return Result.Success;
                }
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }

        /// <summary>
        /// The dialog's list is paired with ShadeObjs by position through Zip, so order must match.
        /// Unpaired items on either side are skipped.
        /// </summary>
        public static void SetProperties(RhinoDoc doc, List<ShadeObject> ShadeObjs)
        {
            // duplicate objects in any case to avoid any unwanted changes
            var shades = ShadeObjs.Select(c => c.Data.HBObjectCopy).ToList();

            var modelEntity = ModelEntity.CurrentModel;
            shades = shades.Select(c => c.DuplicateShade()).ToList();

            // we just need to duplicate the library to make sure undo/redo works
            // as expected
            var lib = modelEntity.HBModelProperties;
            // lib stays as the undo target, and the dialog only edits libDup.
            ModelProperties libDup = lib.DuplicateModelProperties();

            var dialog = new Dialog_ShadeProperty(libDup, shades);
            // Anything other than a List<Shade>, such as a cancel, returns with the document and
            // the library unchanged.
            if (!(dialog.ShowModal(RhinoEtoApp.MainWindow) is List<Shade> newShadesProp)) return;

            var newShadeObjects = ShadeObjs.Zip(newShadesProp, (rm, hb) => new { rm, hb });
            var rhinoObjs = new List<RhinoObject>();

            foreach (var shadePair in newShadeObjects)
            {
                // duplicate object
                // copy geometry and attributes from the original
                var newObj = shadePair.rm.DuplicateShadeObject();
                // update property
                newObj.UpdateHBObjectProperty(shadePair.hb);
                // add the Id
                newObj.Id = shadePair.rm.Id;

                // A shade that is its own top host is committed directly.
                if (newObj.IsTopHost)
                {
                    rhinoObjs.Add(newObj);
                }
                else
                {
                    // replace top object
                    doc.Objects.Replace(new ObjRef(newObj.Id), newObj);
                    // only pass top object for the update
                    rhinoObjs.Add(newObj.TopObj.Object());
                }
            }
            
            // do action
            Action redo = () =>
            {
                // The closures hold the two library instances, so undo and redo always toggle
                // between them.
                modelEntity.SetModelProperty(libDup);
            };

            Action undo = () =>
            {
                modelEntity.SetModelProperty(lib);
            };

            ModelEntity.CurrentModel.Update(doc, rhinoObjs, redo, undo);
        }
    }
}
