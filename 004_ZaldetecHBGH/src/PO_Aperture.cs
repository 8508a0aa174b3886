/*
 * Configures the shared base component for apertures: the base class reads the model path and
 * object type below to build its parameters and pull orphaned apertures.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using HoneybeeSchema;
using Core;
using Rhino.Geometry;
using Grasshopper.Kernel.Parameters;

namespace Zaldetec.HB.GH
{
    public class PO_Aperture : PO_BaseComponent
    {

        protected override System.Drawing.Bitmap Icon => Resource.Aperture;

        public override Guid ComponentGuid => new Guid("d0b5cc08-adcc-44b2-8439-8c302345765e");

        public PO_Aperture()
          : base("PO Aperture", "Aperture", "Contains a collection of apertures")
        { }

        internal override string _python_model_path => "model.orphaned_apertures";
        /// <summary>
        /// The Aperture type makes the base class register a mesh-reference input.
        /// </summary>
        internal override ModelEntity.ObjectType _objectType => ModelEntity.ObjectType.Aperture;
    }
}
