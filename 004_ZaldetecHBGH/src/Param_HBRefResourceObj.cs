/*
 * Input parameter without persistent data that turns incoming data into resource goo.
 * PreferredCast looks up strings as IDs through the delegate passed to the constructor and unwraps
 * object wrappers. It accepts the result only when PythonObjectHelper can name its Python type;
 * every other case yields null.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Core;

using System;
using System.Windows.Forms;

namespace Zaldetec.HB.GH
{
    public class Param_HBRefResourceObj : GH_Param<GH_HBRefResourceObjGoo>, IParam_HBRefObj
    {
        Core.ModelEntity.ResourceObjectType _objectType;
        public override string TypeName => $"{_objectType}";

        /// <summary>
        /// Resolves a string ID to an object; it is null when the protected constructor is used, in
        /// which case string inputs resolve to null.
        /// </summary>
        Func<string, object> _action_object_by_id;

        protected Param_HBRefResourceObj() : this(0, null) { }

        /// <summary>
        /// Parameter Constructor
        /// </summary>
        /// <param name="objectType"></param>
        public Param_HBRefResourceObj(Core.ModelEntity.ResourceObjectType objectType,
            Func<string, object> findObjByID)
            : base(new GH_InstanceDescription())
        {
            _objectType = objectType;
            _action_object_by_id = findObjByID;
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid => new Guid("AEFD36A4-2330-400F-9245-CFBBB6306E19");

        protected override GH_HBRefResourceObjGoo PreferredCast(object data)
        {
            try
            {
                object obj = data;
                if (obj is GH_String strId)
                {
                    // For an input "id1" the delegate is called with "id1", and its result,
                    // possibly null, replaces the string.
                    obj = _action_object_by_id?.Invoke(strId.Value);
                }
                else if (obj is GH_ObjectWrapper objWrap)
                {
                    obj = objWrap.Value;
                }

                // A null input, a lookup that found nothing or an empty wrapper stops here with no
                // goo.
                if (obj == null)
                    return null;

                string objType = PythonObjectHelper.GetPythonObjectType(obj);
                if (!string.IsNullOrEmpty(objType))
                {
                    return new GH_HBRefResourceObjGoo(objType, obj);
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the geometry reference parameters, there is no persistent data to clear; only
        /// volatile data and the document reference table are reset before expiring.
        /// </summary>
        public void ClearParamData()
        {
            ClearData();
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
        }

        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            return false;
        }
    }
}
