using Honeybee.UI;
using Rhino.Geometry;
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// A result mesh coloured by its values through a legend (see Convert.ColorMeshWithValue).
    /// </summary>
    public class AnalyticalMesh
    {
        /// <summary>
        /// The mesh with one vertex colour per vertex, taken from the legend.
        /// </summary>
        public Mesh ResultMesh { get; }

        /// <summary>
        /// The values the mesh was coloured with (one per face or per vertex).
        /// </summary>
        public IList<double> Values { get; }

        /// <summary>
        /// The legend that maps values to colours.
        /// </summary>
        public LegendParameter LegendParameter { get; }

        public AnalyticalMesh(Mesh resultMesh, IList<double> values, LegendParameter legendParameter)
        {
            ResultMesh = resultMesh;
            Values = values;
            LegendParameter = legendParameter;
        }
    }
}
