/*
 * Lets the user pick point objects, keeps those that are ViewObject, and edits their Honeybee view
 * settings in a modal dialog. RunCommand rejects non-interactive runs before prompting and passes
 * the views to SetProperties. SetProperties edits duplicated Honeybee views. It then asks each
 * original ViewObject to build a Rhino object from its edited view, sets the original Id on that
 * object and commits all of them through ModelEntity.CurrentModel.Update. No model-properties
 * library or undo actions are involved.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input.Custom;
using Rhino.UI;

using Core;
using Core.Objects;
using Honeybee.UI;
using Rhino.Geometry;
using HoneybeeSchema;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_EditViewProperties : Command
    {
        /// <summary>
        /// Overwritten on each construction; Instance returns the last command built.
        /// </summary>
        private static PO_EditViewProperties _instance;
        public PO_EditViewProperties()
        {
            _instance = this;
        }

        ///<summary>The only instance of the PO_EditViewProperties command.</summary>
        public static PO_EditViewProperties Instance
        {
            get { return _instance; }
        }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "PO_EditViewProperties";

        /// <summary>
        /// Returns Failure on license failure, scripted runs, a selection without any ViewObject,
        /// or an exception. It returns the picker's result if selection is aborted, and Success
        /// otherwise.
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
                if (mode != RunMode.Interactive)
                {
                    string str = string.Format($"Scriptable version of {EnglishName}" +
                                       $" command not implemented.");
                    RhinoApp.WriteLine(str);
                    return Result.Failure;
                }

                using (GetObject go = new GetObject())
                {
                    go.SetCommandPrompt("Select view objects to set their properties");
                    // Only point objects can be picked, and OfType below keeps just ViewObject
                    // among them.
                    go.GeometryFilter = ObjectType.Point;

                    go.GetMultiple(1, 0);

                    if (go.CommandResult() != Result.Success)
                        return go.CommandResult();

                    if (go.ObjectCount == 0)
                        return Result.Cancel;

                    var views = go.Objects().Select(c => c.Object()).OfType<ViewObject>().ToList();

                    if (!views.Any())
                    {
                        RhinoApp.WriteLine("No view object was selected!");
                        return Result.Failure;
                    }

                    SetProperties(doc, views);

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
        /// Zip matches the dialog's views to viewObjs by index. The dialog must therefore keep
        /// their order, and any surplus on either side is skipped.
        /// </summary>
        public static void SetProperties(RhinoDoc doc, List<ViewObject> viewObjs)
        {
            // duplicate objects in any case to avoid any unwanted changes
            var hbViews = viewObjs.Select(c => c.Data.HBObjectCopy).ToList();

            var modelEntity = ModelEntity.CurrentModel;
            // The dialog edits these duplicates, so the Honeybee views behind viewObjs stay as
            // they were if it is cancelled.
            hbViews = hbViews.Select(c => c.DuplicateView()).ToList();

            var dialog = new Dialog_ViewProperty(hbViews);
            
            // A result that is not a List<View> ends the method before any object is touched.
            if (!(dialog.ShowModal(RhinoEtoApp.MainWindow) is List<View> newProp)) return;

            var newViewObjects = viewObjs.Zip(newProp, (rm, hb) => new { rm, hb });
            var rhinoObjs = new List<RhinoObject>();
            
            foreach (var viewObjPair in newViewObjects)
            {
                // duplicate object
                // copy geometry and attributes from the original
                var hbView = viewObjPair.hb;
                // Here the original ViewObject produces the updated Rhino object through the out
                // parameter, rather than being duplicated first as in the other commands.
                viewObjPair.rm.UpdateHBObjectProperty(hbView, out var rhinoView);

                // add the Id
                rhinoView.Id = viewObjPair.rm.Id;
                // add it to objects
                rhinoObjs.Add(rhinoView);
            }

            // Only the rebuilt objects are passed, with no redo or undo actions.
            ModelEntity.CurrentModel.Update(doc, rhinoObjs);
        }
    }
}
