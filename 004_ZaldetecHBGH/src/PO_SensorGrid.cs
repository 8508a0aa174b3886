/*
 * Exposes a model's sensor grids through PO_BaseComponent, giving it the radiance sensor_grids
 * Python path and the SensorGrid object type.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;

using Core;

namespace Zaldetec.HB.GH
{
    public class PO_SensorGrid : PO_BaseComponent
    {
        protected override Bitmap Icon => Resource.SensorGrid;
        public override Guid ComponentGuid => new Guid("d0b5cc08-adca-44a8-8439-9c302345765e");
        public PO_SensorGrid()
            : base("PO SensorGrid", "SensorGrid", "Contains a collection of sensor grids") { }

        internal override string _python_model_path => "model.properties.radiance.sensor_grids";
        internal override ModelEntity.ObjectType _objectType => ModelEntity.ObjectType.SensorGrid;
    }
}
