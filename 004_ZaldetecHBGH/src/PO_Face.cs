/*
 * Declares the face Grasshopper component: its icon, component id, names, Python model path and
 * object type, with all behaviour taken from PO_BaseComponent.
 */
using Core;
using System.Drawing;
using System;

namespace Zaldetec.HB.GH
{
    public class PO_Face : PO_BaseComponent
    {
        protected override Bitmap Icon => Resource.Face;
        public override Guid ComponentGuid => new Guid("253850D3-078A-4CEC-9168-FE8C90208BCF");
        public PO_Face() : base("PO Face", "Face", "Contains a collection of faces")
        {
        }

        internal override string _python_model_path => "model.orphaned_faces";
        /// <summary>
        /// The type is OrphanedFace, matching the orphaned_faces path above.
        /// </summary>
        internal override ModelEntity.ObjectType _objectType => ModelEntity.ObjectType.OrphanedFace;
    }
}
