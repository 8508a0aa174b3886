/*
 * Input parameter for point objects referenced from the Rhino document, restricted to one object
 * type. Manual prompts fetch GH_HBRefPointObjGoo through GH_HBRefObjGetter, filtered by that type.
 * ConversionCallback rejects converted goo whose type name does not fit the type and reports an
 * error on the owning component. ClearParamData wipes volatile and persistent data together. The
 * public Menu_Append helpers expose standard menu sections, while AppendMenuItems adds none.
 */
using Grasshopper.Kernel;

using Core;

using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Zaldetec.HB.GH
{
    public class Param_HBRefPointObj : GH_PersistentGeometryParam<GH_HBRefPointObjGoo>, IParam_HBRefObj
    {
        Core.ModelEntity.ObjectType _objectType;

        protected Param_HBRefPointObj() : this(0) { }
        public override string TypeName => $"{_objectType}";

        /// <summary>
        /// Parameter Constructor
        /// </summary>
        /// <param name="objectType"></param>
        public Param_HBRefPointObj(Core.ModelEntity.ObjectType objectType)
            : base(new GH_InstanceDescription())
        {
            _objectType = objectType;
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid => new Guid("BE0EE472-BBC8-45E2-97BA-3C8A371A22C5");

        protected override GH_GetterResult Prompt_Plural(ref List<GH_HBRefPointObjGoo> values)
        {
            try
            {
                // A null or empty list and any exception thrown by the getter all turn into
                // cancel.
                values = GH_HBRefObjGetter.GetPointObjects(_objectType);
                if (values == null || values.Count == 0)
                    return GH_GetterResult.cancel;
                else
                    return GH_GetterResult.success;
            }
            catch (Exception)
            {
                return GH_GetterResult.cancel;
            }
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_HBRefPointObjGoo value)
        {
            try
            {
                // A single pick follows the same rule: null or an exception means cancel.
                value = GH_HBRefObjGetter.GetPointObject(_objectType);
                if (value == null)
                    return GH_GetterResult.cancel;
                else
                    return GH_GetterResult.success;
            }
            catch (Exception)
            {
                return GH_GetterResult.cancel;
            }
        }

        /// <summary>
        /// Callback when calculating the Param values for the Grasshopper component
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        protected override void ConversionCallback(object source, GH_HBRefPointObjGoo target)
        {
            string selectedType = _objectType.ToString();
            // The test is substring containment within the enum value's name, not equality, so a
            // type name that appears anywhere inside that name passes.
            if (!selectedType.Contains(target.POTypeName))
                (Attributes.GetTopLevel.DocObject as PO_BaseComponent)?
                    .AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"Failed to cast {target.POTypeName} object to the supported type: {selectedType}");
            else
                base.ConversionCallback(source, target);
        }

        public void ClearParamData()
        {
            ClearData();
            PersistentData?.ClearData();
            // Also clears the document's reference table, then ExpireSolution(false) marks the
            // parameter stale without starting a new solution.
            OnPingDocument()?.ClearReferenceTable();
            ExpireSolution(false);
        }

        public void Menu_AppendStageTags(ToolStripDropDown menu)
        {
            Menu_AppendWireDisplay(menu);
            Menu_AppendReverseParameter(menu);
            Menu_AppendFlattenParameter(menu);
            Menu_AppendGraftParameter(menu);
            Menu_AppendSimplifyParameter(menu);
        }

        public void Menu_AppendGetObject(ToolStripDropDown menu)
        {
            Menu_AppendPromptOne(menu);
            Menu_AppendPromptMore(menu);
        }

        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            return false;
        }
    }
}
