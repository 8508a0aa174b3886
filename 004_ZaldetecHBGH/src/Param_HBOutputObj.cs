/*
 * Output parameter that holds GH_HBPythonObjectGoo items and draws them in Rhino viewports.
 * PreferredCast wraps incoming data together with the current Hidden flag. ChangePreview updates
 * that flag and, when turning preview on, asks each stored goo to build its preview cache. The two
 * draw methods then walk every branch and delegate to each non-null goo, using a colour or
 * material chosen by selection state. Preview starts hidden, so nothing is drawn until
 * ChangePreview(false) runs.
 */
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;

using Rhino.Display;
using Rhino.Geometry;

using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Zaldetec.HB.GH
{
    public class Param_HBOutputObj : GH_PersistentParam<GH_HBPythonObjectGoo>, IGH_PreviewObject
    {
        Core.ModelEntity.ObjectType _objectType;

        /// <summary>
        /// Chains with 0, the default value of the object type enum.
        /// </summary>
        protected Param_HBOutputObj() : this(0) { }
        public override string TypeName => $"{_objectType}";

        /// <summary>
        /// Starts true, so both draw methods return at once until preview is switched on.
        /// </summary>
        private bool _hidden = true;

        /// <summary>
        /// Parameter Constructor
        /// </summary>
        /// <param name="objectType"></param>
        public Param_HBOutputObj(Core.ModelEntity.ObjectType objectType)
            : base(new GH_InstanceDescription())
        {
            _objectType = objectType;
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid => new Guid("2E9207D4-17AC-4872-AB3D-D2FBA20D8DD0");

        public bool Hidden
        {
            get { return _hidden; }
            set { _hidden = value; }
        }

        /// <summary>
        /// True if the param contains geometry pipeline
        /// </summary>
        public bool IsPreviewCapable => true;

        /// <summary>
        /// Gets the bounding box of all stored preview geometry in world coordinates.
        /// If there is no stored geometry then an invalid bounding box is returned.
        /// Expensive to construct. Code that calls this should cache the returned box.
        /// </summary>
        public BoundingBox ClippingBox => Preview_ComputeClippingBox();

        /// <summary>
        /// Both prompts cancel, so this parameter offers no way to set persistent data by picking.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<GH_HBPythonObjectGoo> values)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_HBPythonObjectGoo value)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_HBPythonObjectGoo PreferredCast(object data)
        {
            GH_HBPythonObjectGoo hbObj = new GH_HBPythonObjectGoo(data, Hidden);
            return hbObj;
        }

        internal void ChangePreview(bool hidden)
        {
            Hidden = hidden;

            // With nothing stored there is nothing to refresh; the flag has already been updated
            // above.
            if (m_data.IsEmpty || m_data.DataCount == 0)
                return;

            // don't bother computing preview cache
            if (hidden)
                return;

            // Caches are rebuilt for every stored item each time preview is turned on, skipping
            // null slots in the tree.
            foreach (var branch in m_data.Branches)
                foreach (GH_HBPythonObjectGoo hb in branch)
                    if (hb != null)
                        hb.GenPreviewCache();
        }

        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            return false;
        }

        /// <summary>
        /// Draw wires.
        /// </summary>
        /// <param name="args"></param>
        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            // A locked parameter and a hidden preview both suppress drawing, the same as in the
            // mesh pass below.
            if (m_data.IsEmpty || m_data.DataCount == 0 || Locked || _hidden)
                return;

            // Whether the top-level object is selected decides the highlight wire colour.
            Color wireColor = Attributes.GetTopLevel.Selected ? args.WireColour_Selected : args.WireColour;

            var args_wire = new GH_PreviewWireArgs(args.Viewport, args.Display, wireColor, args.DefaultCurveThickness);
            foreach (var branch in m_data.Branches)
                foreach (GH_HBPythonObjectGoo hb in branch)
                    if (hb != null)
                        hb.DrawViewportWires(args_wire);
        }

        /// <summary>
        /// Draw meshes.
        /// </summary>
        /// <param name="args"></param>
        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (m_data.IsEmpty || m_data.DataCount == 0 || Locked || _hidden)
                return;

            DisplayMaterial material = Attributes.GetTopLevel.Selected ? args.ShadeMaterial_Selected : args.ShadeMaterial;

            // Shading uses the selected or normal material and the meshing settings carried by the
            // preview args.
            var args_mesh = new GH_PreviewMeshArgs(args.Viewport, args.Display, material, args.MeshingParameters);
            foreach (var branch in m_data.Branches)
                foreach (GH_HBPythonObjectGoo hb in branch)
                    if (hb != null)
                        hb.DrawViewportMeshes(args_mesh);
        }
    }
}
