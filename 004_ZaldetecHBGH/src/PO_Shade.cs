/*
 * Exposes a model's orphaned shades through PO_BaseComponent, giving it the Python path and the
 * Shade object type.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;

using Core;

namespace Zaldetec.HB.GH
{
    public class PO_Shade : PO_BaseComponent
    {
        protected override Bitmap Icon => Resource.Shade;
        public override Guid ComponentGuid => new Guid("d0b5cc08-adcc-44a8-8439-8c302345765e");
        public PO_Shade()
            : base("PO Shade", "Shade", "Contains a collection of shades") { }

        internal override string _python_model_path => "model.orphaned_shades";
        internal override ModelEntity.ObjectType _objectType => ModelEntity.ObjectType.Shade;
    }
}
