/*
 * Exposes a model's radiance views through PO_BaseComponent, giving it the Python path and the
 * View object type.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;

using Core;

namespace Zaldetec.HB.GH
{
    public class PO_View : PO_BaseComponent
    {
        protected override Bitmap Icon => Resource.View;
        public override Guid ComponentGuid => new Guid("57BA6089-6BA9-4DFC-B626-4AB42E6CF2BB");
        public PO_View()
            : base("PO View", "View", "Contains a collection of views") { }

        internal override string _python_model_path => "model.properties.radiance.views";
        internal override ModelEntity.ObjectType _objectType => ModelEntity.ObjectType.View;
    }
}
