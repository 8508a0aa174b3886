/*
 * Script-variable parameter tagged with a resource object type. It is kept off the toolbar,
 * reports the enum value's name as its type name and adds no menu items.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

using System;
using System.Windows.Forms;

namespace Zaldetec.HB.GH
{
    public class Param_HBOutputResourceObj : Param_ScriptVariable
    {
        Core.ModelEntity.ResourceObjectType _objectType;

        /// <summary>
        /// Chains with 0, the default value of the resource type enum.
        /// </summary>
        protected Param_HBOutputResourceObj() : this(0) { }
        public override string TypeName => $"{_objectType}";

        /// <summary>
        /// Parameter Constructor
        /// </summary>
        /// <param name="objectType"></param>
        public Param_HBOutputResourceObj(Core.ModelEntity.ResourceObjectType objectType)
        {
            _objectType = objectType;
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid => new Guid("E77D9F98-4202-4493-BC56-65CE1F071702");

        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            return false;
        }
    }
}
