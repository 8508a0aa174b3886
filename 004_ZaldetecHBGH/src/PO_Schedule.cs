/*
 * Lets a user pick or edit Honeybee schedule rulesets in modal dialogs, and gives
 * PO_BaseResourceComponent its resource type, identifier lookup and Python path. Picking starts
 * from a properties-only document model and swaps its schedules for the manager dialog's result.
 * Editing is a round trip. The first abridged ruleset in the input is turned into a full
 * ScheduleRuleset with its type limit object by ToReal, edited, turned back by ToAbridged, and
 * packed into a new model. In EditObject, a missing schedule or a null dialog result returns the
 * duplicated input instead of null.
 */
using System;
using System.Drawing;
using Honeybee.UI;
using Grasshopper.Kernel;
using Eto.Forms;
using HoneybeeSchema;
using Core;
using Rhino.UI;
using System.Linq;

namespace Zaldetec.HB.GH
{
    public class PO_Schedule : PO_BaseResourceComponent
    {
        protected override Bitmap Icon => Resource.Schedule;
        public override Guid ComponentGuid => new Guid("4009eaf0-0ec3-4f9f-a4e7-ffe0d907f1ed");
        public PO_Schedule()
            : base("PO Schedule", "Schedule", "Contains a collection of Honeybee schedules") { }

        internal override ModelEntity.ResourceObjectType _objectType => ModelEntity.ResourceObjectType.Schedule;
        internal override Func<string, object> _action_object_by_id => PythonObjectHelper.GetScheduleByIdentifier;
        internal override string _python_model_path => "model.properties.energy.schedules";

        /// <summary>
        /// Returns null after a message when there is no current model; otherwise radiance,
        /// construction sets, constructions, program types, HVACs and SHWs are nulled, so the
        /// schedule-related energy data remains.
        /// </summary>
        private Model GetRhinoModel()
        {
            var entity = ModelEntity.CurrentModel;
            if (entity == null)
            {
                Dialogs.ShowTextDialog("No valid model in the current Rhino document!", "Pollination");
                return null;
            }
            var hbmodel = entity.GetHBModelWithPropertiesOnly(includeEnergyOutside: true, includeRadOutside: false);
            hbmodel.Properties.Radiance = null;
            hbmodel.Properties.Energy.ConstructionSets = null;
            hbmodel.Properties.Energy.Constructions = null;
            hbmodel.Properties.Energy.ProgramTypes = null;
            hbmodel.Properties.Energy.Hvacs = null;
            hbmodel.Properties.Energy.Shws = null;
            return hbmodel;
        }

        protected override Model GetObjectFromRhino()
        {
            var hbmodel = GetRhinoModel();
            if (hbmodel == null) return null;

            ModelEnergyProperties prop = hbmodel.Properties.Energy;

            Dialog_ScheduleRulesetManager mgr = new Dialog_ScheduleRulesetManager(ref prop, true);

            var schedules = mgr.ShowModal(RhinoEtoApp.MainWindow);
            if (schedules == null) { return null; }

            hbmodel.Properties.Energy.Schedules.Clear();
            hbmodel.Properties.Energy.AddSchedules(schedules);
            return hbmodel;
        }

        protected override Model EditObject(Model model)
        {
            var hbmodel = GetRhinoModel();
            var inputModel = model.DuplicateModel();

            if (hbmodel != null) hbmodel.MergeModelProperties(inputModel);
            else hbmodel = inputModel;

            // Returns the duplicate unchanged when the input has no ScheduleRulesetAbridged.
            var obj = inputModel.Properties.Energy.ScheduleList.OfType<ScheduleRulesetAbridged>().FirstOrDefault();
            if (obj == null) { return inputModel; }
            // The limit is matched by identifier against the ruleset's ScheduleTypeLimit string;
            // limit is null when none matches.
            var limit = inputModel.Properties.Energy.ScheduleTypeLimits
                .FirstOrDefault(_ => _.Identifier == obj.ScheduleTypeLimit);

            // The dialog takes a full ScheduleRuleset, so the abridged form is expanded first.
            ToReal(obj, limit, out ScheduleRuleset realObj);

            Dialog_Schedule dialog =
                new Dialog_Schedule(realObj, false);

            var result = dialog.ShowModal(RhinoEtoApp.MainWindow);
            if (result == null) { return inputModel; }

            ToAbridged(result, out ScheduleRulesetAbridged abridged, out ScheduleTypeLimit typeLimit);

            // A new energy property set gets only the edited schedule and, when present, its type
            // limit, and is wrapped in a model with the fixed identifier "moid".
            var prop = new ModelEnergyProperties(null, null, null, null, null, null, null,
                null, null);
            prop.FillNulls();
            prop.AddSchedule(abridged);
            if (typeLimit != null) prop.AddScheduleTypeLimit(typeLimit);
            return new Model("moid", new ModelProperties(prop, null));
        }

        /// <summary>
        /// Builds the abridged form, using the display name as identifier when one is set, e.g.
        /// DisplayName "Office" and Identifier "sch_1" give identifier "Office". The type limit
        /// object becomes an identifier string and is also handed out separately; both are null
        /// when the ruleset has no limit.
        /// </summary>
        private static void ToAbridged(ScheduleRuleset obj, out ScheduleRulesetAbridged abridged,
            out ScheduleTypeLimit typeLimit)
        {
            var r = obj;
            var disp = r.DisplayName ?? r.Identifier;
            abridged = new ScheduleRulesetAbridged(disp, r.DaySchedules, r.DefaultDaySchedule, null, null,
                null, null, null, null, null);
            abridged.DisplayName = disp;
            abridged.ScheduleRules = r.ScheduleRules;
            abridged.HolidaySchedule = r.HolidaySchedule;
            abridged.SummerDesigndaySchedule = r.SummerDesigndaySchedule;
            abridged.WinterDesigndaySchedule = r.WinterDesigndaySchedule;
            abridged.ScheduleTypeLimit = r.ScheduleTypeLimit?.Identifier;
            typeLimit = r.ScheduleTypeLimit;
        }

        /// <summary>
        /// Copies every abridged field into a full ScheduleRuleset, with the resolved typeLimit
        /// object in place of the identifier string.
        /// </summary>
        private static void ToReal(ScheduleRulesetAbridged abridged,
            ScheduleTypeLimit typeLimit, out ScheduleRuleset realObj)
        {
            var r = abridged;
            realObj = new ScheduleRuleset(r.Identifier, r.DaySchedules, r.DefaultDaySchedule, r.DisplayName,
                r.UserData, r.ScheduleRules, r.HolidaySchedule, r.SummerDesigndaySchedule, r.WinterDesigndaySchedule,
                typeLimit);
        }
    }
}
