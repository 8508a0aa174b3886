// Stand-in for Grasshopper (the visual-programming host): viewport preview interfaces and arguments. Nothing is
// drawn here. Plain replacement, see README.
using System.Drawing;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>An object that draws a preview in the viewports.</summary>
    public interface IGH_PreviewObject
    {
        /// <summary>True when the preview is switched off.</summary>
        bool Hidden { get; set; }

        /// <summary>True when the object has something to preview.</summary>
        bool IsPreviewCapable { get; }

        /// <summary>Box holding everything previewed.</summary>
        BoundingBox ClippingBox { get; }

        /// <summary>Draws wires.</summary>
        void DrawViewportWires(IGH_PreviewArgs args);

        /// <summary>Draws shaded meshes.</summary>
        void DrawViewportMeshes(IGH_PreviewArgs args);
    }

    /// <summary>A goo that draws its own preview.</summary>
    public interface IGH_PreviewData
    {
        /// <summary>Box holding the preview.</summary>
        BoundingBox ClippingBox { get; }

        /// <summary>Draws wires.</summary>
        void DrawViewportWires(GH_PreviewWireArgs args);

        /// <summary>Draws shaded meshes.</summary>
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
    }

    /// <summary>What a preview draws with.</summary>
    public interface IGH_PreviewArgs
    {
        /// <summary>The viewport drawn into.</summary>
        RhinoViewport Viewport { get; }

        /// <summary>The display pipeline.</summary>
        DisplayPipeline Display { get; }

        /// <summary>Wire colour.</summary>
        Color WireColour { get; }

        /// <summary>Wire colour of selected objects.</summary>
        Color WireColour_Selected { get; }

        /// <summary>Curve thickness in pixels.</summary>
        int DefaultCurveThickness { get; }

        /// <summary>Shading material.</summary>
        DisplayMaterial ShadeMaterial { get; }

        /// <summary>Shading material of selected objects.</summary>
        DisplayMaterial ShadeMaterial_Selected { get; }

        /// <summary>Meshing settings for previews.</summary>
        MeshingParameters MeshingParameters { get; }
    }

    /// <summary>Arguments for drawing a goo's wires.</summary>
    public class GH_PreviewWireArgs
    {
        /// <summary>Creates the arguments.</summary>
        public GH_PreviewWireArgs(RhinoViewport viewport, DisplayPipeline pipeline, Color color, int thickness)
        {
            Pipeline = pipeline;
            Color = color;
        }

        /// <summary>The display pipeline.</summary>
        public DisplayPipeline Pipeline { get; }

        /// <summary>Wire colour.</summary>
        public Color Color { get; }
    }

    /// <summary>Arguments for drawing a goo's shaded meshes.</summary>
    public class GH_PreviewMeshArgs
    {
        /// <summary>Creates the arguments.</summary>
        public GH_PreviewMeshArgs(RhinoViewport viewport, DisplayPipeline pipeline, DisplayMaterial material, MeshingParameters meshing)
        {
            Pipeline = pipeline;
            Material = material;
        }

        /// <summary>The display pipeline.</summary>
        public DisplayPipeline Pipeline { get; }

        /// <summary>Shading material.</summary>
        public DisplayMaterial Material { get; }
    }
}
