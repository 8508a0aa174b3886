/*
 * Exposes the rooms of a model through PO_BaseComponent, giving it the Python path and the Room
 * object type.
 */
using Grasshopper.Kernel;
using Core;
using System;
using System.Drawing;

namespace Zaldetec.HB.GH
{
    public class PO_Room : PO_BaseComponent
    {
        protected override Bitmap Icon => Resource.Room;
        public override Guid ComponentGuid => new Guid("d0b5cc08-adca-44a8-8439-8c302345765e");
        public PO_Room()
            : base("PO Room", "Room", "Contains a collection of rooms") { }

        internal override string _python_model_path => "model.rooms";
        internal override ModelEntity.ObjectType _objectType => ModelEntity.ObjectType.Room;
    }
}
