/*
 * Declares the door Grasshopper component: its icon, component id, names, Python model path and
 * object type, with all behaviour coming from PO_BaseComponent.
 */
using Core;
using System.Drawing;
using System;

namespace Zaldetec.HB.GH
{
    public class PO_Door : PO_BaseComponent
    {
        protected override Bitmap Icon => Resource.Door;
        public override Guid ComponentGuid => new Guid("d0b5cc13-adcc-44b2-8439-8c302345765e");
        public PO_Door() : base("PO Door", "Door", "Contains a collection of doors")
        {
        }

        internal override string _python_model_path => "model.orphaned_doors";
        internal override ModelEntity.ObjectType _objectType => ModelEntity.ObjectType.Door;
    }
}
