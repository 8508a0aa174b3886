using Honeybee.UI;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Rhino;
using UnitsNet;
using Rhino.Runtime;
using System.Drawing;

namespace Core.Render
{
    /// <summary>
    /// Mesh with color based value and a legend
    /// </summary>
    public class RenderValueMesh
    {
        /// <summary>
        /// Mesh that contains value in color
        /// </summary>
        public Mesh ResultMesh { get; private set; }

        /// <summary>
        /// Color legend to show result
        /// </summary>
        public LegendScreen LegendScreen { get; private set; }

        public Rectangle LegendBoundary { get => LegendScreen.Boundary; }

        public BoundingBox BoundingBox { get; private set; }



        private bool _disposed = false;

        /// <summary>
        /// The bounding box is computed once here, so a later change to the mesh is not reflected
        /// in it.
        /// </summary>
        public RenderValueMesh(Mesh result, LegendScreen legend)
        {
            ResultMesh = result;
            LegendScreen = legend;
            BoundingBox = GetBoundingBox();
        }

        /// <summary>
        /// Remap the ticker text to custom string.
        /// </summary>
        /// <param name="mapper">Key: Number value of a tick label;
        /// Value: The string to replace the Key</param>
        public void LegendRemap(Dictionary<double, string> mapper)
        {
            LegendScreen.RemapTickLabels(mapper);
        }

        /// <summary>
        /// Draw the mesh with false color and the legend to screen
        /// </summary>
        public bool Render(DrawEventArgs e)
        {
            return Render(e.Display);
        }

        /// <summary>
        /// Draws the mesh first and the legend after, so the legend lands on top of the mesh;
        /// either part may be null and is then skipped.
        /// </summary>
        public bool Render(DisplayPipeline dp)
        {
            if(ResultMesh != null)
                dp.DrawMeshFalseColors(ResultMesh);

            if (LegendScreen != null)
                LegendScreen.Draw(dp);

            return true;
        }

        public void RelocateLegend(int x, int y)
        {
            LegendScreen.Relocate(x, y);
        }

        private BoundingBox GetBoundingBox()
        {
            BoundingBox bbox = BoundingBox.Empty;
            // Union with an empty box leaves the mesh box as is; GetBoundingBox(false) takes the
            // fast, not tight, box.
            bbox.Union(ResultMesh.GetBoundingBox(false));
            return bbox;
        }

        private void DisposeHelper()
        {
            ResultMesh?.Dispose();
            LegendScreen?.Dispose();

            _disposed = true;
        }

        /// <summary>
        /// Repeated calls are ignored after the first, so the mesh and legend are disposed at most
        /// once.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            DisposeHelper();
            GC.SuppressFinalize(this);
        }
    }
}
