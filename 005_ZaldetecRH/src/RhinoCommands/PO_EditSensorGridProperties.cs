/*
 * Lets the user pick mesh objects, keeps those that are SensorGridObject, and edits their Honeybee
 * sensor-grid properties in a modal dialog. RunCommand checks the license and rejects
 * non-interactive runs before any prompt. It then passes the grids to SetProperties. SetProperties
 * edits duplicated Honeybee grids, and the results are written into duplicated Rhino objects that
 * keep the original Ids. These go to ModelEntity.CurrentModel.Update without any model-properties
 * library or undo and redo actions.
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
using HoneybeeSchema;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_EditSensorGridProperties : Command
    {
        /// <summary>
        /// Overwritten on every construction; Instance returns the most recently constructed
        /// command.
        /// </summary>
        static PO_EditSensorGridProperties _instance;
        public PO_EditSensorGridProperties()
        {
            _instance = this;
        }

        ///<summary>The only instance of the PO_EditSensorGridProperties command.</summary>
        public static PO_EditSensorGridProperties Instance
        {
            get { return _instance; }
        }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "PO_EditSensorGridProperties";

        /// <summary>
        /// Returns Failure on license failure, non-interactive mode, no SensorGridObject in the
        /// selection, or any exception. Otherwise it returns the picker's result when selection is
        /// aborted, or Success.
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
                // Unlike the room and shade commands, a scripted run fails here before any
                // selection prompt.
                if (mode != RunMode.Interactive)
                {
                    string str = string.Format($"Scriptable version of {EnglishName}" +
                                       $" command not implemented.");
                    RhinoApp.WriteLine(str);
                    return Result.Failure;
                }

                using (GetObject go = new GetObject())
                {
                    go.SetCommandPrompt("Select sensor grids to set their properties");
                    go.GeometryFilter = ObjectType.Mesh;

                    // At least one object, with no upper limit because of the 0.
                    go.GetMultiple(1, 0);

                    if (go.CommandResult() != Result.Success)
                        return go.CommandResult();

                    if (go.ObjectCount == 0)
                        return Result.Cancel;

                    List<SensorGridObject> sensorGrids;

                    // Meshes that are not SensorGridObject are dropped silently.
                    sensorGrids = go.Objects().Select(c => c.Object()).OfType<SensorGridObject>().ToList();

                    if (!sensorGrids.Any())
                    {
                        RhinoApp.WriteLine("No sensor grid was selected!");
                        return Result.Failure;
                    }

                    SetProperties(doc, sensorGrids);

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
        /// The grids are edited as duplicates, so the originals stay unchanged when the dialog is
        /// cancelled. The returned list is matched to SGObjs by index through Zip.
        /// </summary>
        public static void SetProperties(RhinoDoc doc, List<SensorGridObject> SGObjs)
        {
            // duplicate objects in any case to avoid any unwanted changes
            var senosorGrids = SGObjs.Select(c => c.Data.HBObjectCopy).ToList();

            var modelEntity = ModelEntity.CurrentModel;
            senosorGrids = senosorGrids.Select(c => c.DuplicateSensorGrid()).ToList();

            // Create dialog
            var dialog = new Dialog_SensorGridProperty(senosorGrids);
            // A non-List<SensorGrid> result, such as a cancel, ends the method with no changes.
            if (!(dialog.ShowModal(RhinoEtoApp.MainWindow) is List<SensorGrid> newSensorGrids)) return;

            var SensorGrids = SGObjs.Zip(newSensorGrids, (rm, hb) => new { rm, hb });
            var rhinoObjs = new List<RhinoObject>();

            foreach (var sensorGridPair in SensorGrids)
            {
                // duplicate object
                // copy geometry and attributes from the original
                var newObj = sensorGridPair.rm.DuplicateSensorGridObject();
                // update property
                newObj.UpdateHBObjectProperty(sensorGridPair.hb);
                // add the Id
                newObj.Id = sensorGridPair.rm.Id;
                // add it to objects
                rhinoObjs.Add(newObj);
            }

            // Only the rebuilt objects are passed; this edit involves no library.
            ModelEntity.CurrentModel.Update(doc, rhinoObjs);
        }
    }
}
