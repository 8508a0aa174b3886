/*
 * Rhino command that takes two or more closed Breps, runs an AdjacencySolver over them to
 * intersect and/or match touching faces, and writes the results back to the document and the
 * Honeybee model. RunCommand checks the license, then loops a GetObject prompt whose toggles can
 * open interior construction or modifier dialogs that edit a duplicate of the model library. The
 * chosen construction set is turned into a reversed-construction set by GenReversedConstructions.
 * The solver receives both sets, and AddReversedConstructions puts every looked-up and reversed
 * construction into a copied energy library. Shade outputs replace their geometry directly, while
 * room outputs go through the model's Update with redo/undo actions that swap the old and new
 * energy properties.
 */
using HoneybeeSchema;
using HoneybeeSchema.Energy;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Runtime;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Honeybee.UI;
using Core;
using Core.Objects;

namespace Zaldetec.RH.RhinoCommands
{
    /// <summary>
    /// Rhino command registered under the name PO_SolveAdjacency; the escape flag below is shared
    /// between the key handler and the selection loop.
    /// </summary>
    public class PO_SolveAdjacency : Rhino.Commands.Command
    {
        /// <summary>
        /// Besides storing the instance, adds this command's name to Rhino's
        /// auto-save-before-commands list so the file is saved before the command runs.
        /// </summary>
        public PO_SolveAdjacency()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            _instance = this;

            // AutoSaveBeforeCommand
            var autoSaveBeforeCommand = Rhino.ApplicationSettings.FileSettings.AutoSaveBeforeCommands()?.ToList();
            // A null list from the settings is treated as empty so the name can still be added.
            if (autoSaveBeforeCommand == null)
            {
                autoSaveBeforeCommand = new List<string>();
            }

            var commandsToSaveBeforeCall = autoSaveBeforeCommand as IList<string>;

            var commandName = this.EnglishName;
            // The name is added only when absent, so constructing the command again does not
            // create duplicate entries.
            if (!commandsToSaveBeforeCall.Contains(commandName))
            {
                commandsToSaveBeforeCall.Add(commandName);

                // ReSharper disable once CoVariantArrayConversion
                Rhino.ApplicationSettings.FileSettings.SetAutoSaveBeforeCommands(commandsToSaveBeforeCall.ToArray());

                var ss = Rhino.ApplicationSettings.FileSettings.AutoSaveBeforeCommands();
            }
        }

        ///<summary>The only instance of this command.</summary>
        private static PO_SolveAdjacency _instance;
        public static PO_SolveAdjacency Instance => _instance;

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "PO_SolveAdjacency";
        /// <summary>
        /// Set by RhinoApp_EscapeKeyPressed and reset at the start of each run; it is checked right
        /// after each GetMultiple call.
        /// </summary>
        private bool m_escape_key_pressed = false;
        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            // Without a license the error text is printed and nothing in the document is touched.
            if (!Utility.CheckIfLicensed(out string error))
            {
                RhinoApp.WriteLine(error);
                return Result.Failure;
            }

            try
            {
                // get model library
                var modelProp = ModelEntity.CurrentModel.HBModelProperties;
                // duplicate it to avoid accidental modification
                var libOldProps = modelProp.DuplicateModelProperties();

                // Both sets start empty and change only when the matching option is switched on
                // and its dialog returns a result.
                InteriorSet constructionSet = new InteriorSet();
                InteriorSet modifierSet = new InteriorSet();

                m_escape_key_pressed = false;
                RhinoApp.EscapeKeyPressed += RhinoApp_EscapeKeyPressed;
                bool isShortFace = false;

                var doIntersect = true;
                var doMatch = true;


                doIntersect = Settings.GetBool("DoIntersect", true);
                doMatch = Settings.GetBool("DoMatch", true);
                isShortFace = Settings.GetBool("SetAirBoundary", false);

                // The toggles start from these fixed defaults, and their CurrentValue is what the
                // solver finally uses.
                OptionToggle oDoIntersect = new OptionToggle(true, "No", "Yes");
                OptionToggle oDoMatch = new OptionToggle(true, "No", "Yes");
                OptionToggle oEnableDefaultEditing = new OptionToggle(false, "No", "Yes");
                OptionToggle oEnableInteriorEditing = new OptionToggle(false, "No", "Yes");
                OptionToggle oIsShortFace = new OptionToggle(false, "No", "Yes");

                // select
                List<ObjRef> objRefs = new List<ObjRef>();
                using (GetObject go = new GetObject())
                {
                    go.SetCommandPrompt("Select closed geometries");
                    // These three settings keep the current selection in place while the prompt is
                    // repeated after an option click.
                    go.EnableClearObjectsOnEntry(false);
                    go.EnableUnselectObjectsOnExit(false);
                    go.DeselectAllBeforePostSelect = false;

                    go.GeometryFilter = ObjectType.Brep;

                    // Create and Add option toggle controls
                    while (true)
                    {

                        // Options are cleared and added again on every pass so each prompt shows
                        // the toggles' current values.
                        go.ClearCommandOptions();
                        // Set up do intersection
                        go.AddOptionToggle("DoIntersect", ref oDoIntersect);
                        // Set up do match
                        go.AddOptionToggle("DoMatch", ref oDoMatch);
                        // Set up interior construction set
                        var changeInteriorConstructionSet = go.AddOptionToggle("CustomConstructions", ref oEnableDefaultEditing);
                        // Set up interior modifier set
                        var changeInteriorModifierSet = go.AddOptionToggle("CustomMofifiers", ref oEnableInteriorEditing);
                        // Set up air boundary
                        go.AddOptionToggle("SetAirBoundary", ref oIsShortFace);

                        // At least two objects are required, and a maximum of 0 means there is no
                        // upper limit.
                        var res = go.GetMultiple(2, 0);

                        if (m_escape_key_pressed)
                        {
                            return go.CommandResult();
                        }


                        if (res == GetResult.Option)
                        {
                            // prevent keep select the surface after pressing the settings.
                            go.EnablePreSelect(false, true);
                            var optionIndex = go.OptionIndex();
                            // Option indices come from the AddOptionToggle calls in this same
                            // pass, so the comparison identifies which toggle was clicked.
                            if (changeInteriorConstructionSet == optionIndex)
                            {
                                // Switching the toggle on opens the dialog, and switching it off
                                // resets the set to an empty InteriorSet.
                                if (oEnableDefaultEditing.CurrentValue)
                                {
                                    // pass the reference into the dialog
                                    var energyProp = libOldProps.Energy;
                                    var dlg_interior = new Honeybee.UI.Dialog_ConstructionSet_Interior(ref energyProp, constructionSet, false);
                                    var dialogResult = dlg_interior.ShowModal(Rhino.UI.RhinoEtoApp.MainWindow);
                                    // A null result is treated as a cancelled dialog, and the
                                    // previously chosen set is kept.
                                    if (dialogResult != null)
                                        constructionSet = dialogResult;
                                }
                                else
                                    constructionSet = new InteriorSet();
                            }

                            else if (changeInteriorModifierSet == optionIndex)
                            {
                                if (oEnableInteriorEditing.CurrentValue)
                                {
                                    // pass the reference into the dialog
                                    var radianceProp = libOldProps.Radiance;
                                    var dlg_interior = new Honeybee.UI.Dialog_ModifierSet_Interior(ref radianceProp, modifierSet, false);
                                    var dialogResult = dlg_interior.ShowModal(Rhino.UI.RhinoEtoApp.MainWindow);
                                    if (dialogResult != null)
                                        modifierSet = dialogResult;
                                }
                                else
                                    modifierSet = new InteriorSet();
                            }

                            // After any option click the loop prompts again instead of going on to
                            // the solve.
                            continue;
                        }

                        else if (res != GetResult.Object)
                            return Result.Cancel;

                        else if (go.ObjectsWerePreselected)
                        {
                            // prevent keep select the surface after pressing the settings.
                            go.EnablePreSelect(false, true);
                            // Preselected objects are not accepted straight away; the prompt is
                            // shown again with preselection disabled.
                            continue;
                        }

                        if (go.CommandResult() != Result.Success)
                            return go.CommandResult();

                        else if (go.ObjectCount <= 1)
                            return go.CommandResult();

                        else
                        {
                            // do not need to check whether or not it is a brep because the type of selection is brep.
                            objRefs = go.Objects()
                                        .Where(c => { var b = c.Brep(); return b != null && b.IsSolid;  })
                                        .ToList();
                            
                            isShortFace = oIsShortFace.CurrentValue;
                            doIntersect = oDoIntersect.CurrentValue;
                            doMatch = oDoMatch.CurrentValue;

                            // save on setting
                            Settings.SetBool("SetAirBoundary",isShortFace);
                        }

                        break;
                    }
                }

                // With both steps off there is nothing to compute, so the command returns Nothing
                // before any change is made.
                if (!doIntersect && !doMatch)
                {
                    return Result.Nothing;
                }

                // select guids
                var selectedGuids = objRefs.Select(c => c.ObjectId).ToList();

                // get tolerance
                var fuzzyMatchTol = doc.ModelAbsoluteTolerance * 2;


                // convert constructions to reversed
                var updatedConstructionSet = GenReversedConstructions(constructionSet, out var allConstructions);

                // create adjSolver
                var slover = new AdjacencySolver(isShortFace, constructionSet, updatedConstructionSet, modifierSet);

                HostUtils.DisplayOleAlerts(false);
                // The match tolerance is twice the model tolerance, so a model tolerance of 0.01
                // gives 0.02; ToList runs the solver once, here.
                var outputs = slover.Execute(objRefs, doIntersect, doMatch, fuzzyMatchTol).ToList();


                // set objects model info
                var libProp = ModelEntity.CurrentModel.HBModelProperties;
                // The current energy properties are kept for undo, and a duplicate receives the
                // reversed constructions for redo.
                var libOldEng = libProp.Energy;
                var libNewEng = libOldEng.DuplicateModelEnergyProperties();
                AddReversedConstructions(ref libNewEng, allConstructions);

                // Outputs are split by IsRoom, so each lookup below is null when no output of that
                // kind exists.
                var mixObjects = outputs.GroupBy( c => c.IsRoom);

                var rooms = mixObjects
                    .FirstOrDefault(c => c.Key);

                var shades = mixObjects
                    .FirstOrDefault(c => !c.Key);

                // update shades
                if (shades != null && shades.Any())
                {
                    foreach (var output in shades)
                    {
                        // Shade outputs replace the existing document object with the same Guid
                        // and are not part of the redo/undo actions.
                        doc.Objects.Replace(output.Guid, output.Brep);
                    }
                }

                // update rooms
                if (rooms != null && rooms.Any())
                {
                    // The Select is deferred, so ToRoomObject runs only when Update enumerates it.
                    var res = rooms.Select(c => c.ToRoomObject());
                    
                    // build redo and undo options
                    Action redoUIAction = () => 
                    {
                        // Redo installs the library that contains the reversed constructions.
                        libProp.Energy = libNewEng;
                        ModelEntity.CurrentModel.SetModelProperty(libProp);
                    };

                    Action undoUIAction = () => 
                    {
                        // Undo puts back the energy properties that were read before the solver
                        // ran.
                        libProp.Energy = libOldEng;
                        ModelEntity.CurrentModel.SetModelProperty(libProp);
                    };

                    ModelEntity.CurrentModel.Update(doc: doc, objs: res, redoUIAction, undoUIAction);
                }


                // get objects with errors
                if (AdjacencySolver.BrepWithError.Any())
                {
                    doc.Objects.UnselectAll();

                    // Failed Breps are labeled in the viewport after the selection is cleared, and
                    // their messages are joined into one dialog.
                    Utility.LabelInValid(doc, AdjacencySolver.BrepWithError);

                    var errors = AdjacencySolver.BrepWithError.Select(c => c.FormatedErrorMessage);
                    var formatedErrors = string.Join(Environment.NewLine, errors);
                    Rhino.UI.Dialogs.ShowTextDialog("Encountered some objects (labeled in Rhino) that cannot be processed, please double check with them: " + Environment.NewLine + formatedErrors, "Pollination");
                }

                doc.Views.Redraw();

                return Result.Success;
            }
            catch (Exception ex)
            {
                // Any exception thrown during selection, solving or updating is shown to the user,
                // and the command reports failure.
                Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }

        /// <summary>
        /// Looks up the set's six construction identifiers (ceiling, door, floor, wall, window,
        /// glass door) in the system energy library and returns a copy of the set that points at
        /// their reversed versions. allConstructions gets the six looked-up constructions followed
        /// by the six reversed ones, for twelve entries that may include nulls.
        /// </summary>
        private Honeybee.UI.InteriorSet GenReversedConstructions(InteriorSet constructionSet, out List<IConstruction> allConstructions)
        {
            allConstructions = new List<IConstruction>();
            // A null set gives a null result and an empty list.
            if (constructionSet == null) return null;

            var starter = constructionSet;
            var outputSet = constructionSet.Duplicate();

            var conNames = new List<string>() { starter.Ceiling, starter.Door, starter.Floor, starter.Wall, starter.Window, starter.GlassDoor };
            var lib = ModelEntity.SystemEnergyLib;

            // Identifiers missing from the library give null, and that null stays in its position
            // so indexes 0 to 5 still line up with conNames.
            var cons = conNames.Select(_ => lib.ConstructionList.FirstOrDefault(c => c.Identifier == _));
            var ids = cons.Select(c => c?.GenReversedConstruction()).ToList();

            allConstructions = cons.Concat(ids).ToList();

            // If the door identifier is not found, cons[1] is null, so ids[1] is null and
            // outputSet.Door becomes null.
            outputSet.Ceiling = ids[0]?.Identifier;
            outputSet.Door = ids[1]?.Identifier;
            outputSet.Floor = ids[2]?.Identifier;
            outputSet.Wall = ids[3]?.Identifier;
            outputSet.Window = ids[4]?.Identifier;
            outputSet.GlassDoor = ids[5]?.Identifier;

            return outputSet;
        }

        /// <summary>
        /// Adds every non-null entry from the list built by GenReversedConstructions to the given
        /// energy properties; a null list adds nothing.
        /// </summary>
        private void AddReversedConstructions(ref ModelEnergyProperties lib, List<IConstruction> constructionSet)
        {
            if (constructionSet == null) return;

            var objs = constructionSet.Where(c => c != null);

            lib.AddConstructions(objs);
        }

        /// <summary>
        /// Fires on any Escape press while subscribed, which makes the selection loop return after
        /// its current GetMultiple call.
        /// </summary>
        private void RhinoApp_EscapeKeyPressed(object sender, EventArgs e)
        {
            m_escape_key_pressed = true;
        }
    }

}
