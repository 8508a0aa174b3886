// Stand-in for Grasshopper (the visual-programming host): the application-wide instances and settings. Plain
// replacement, see README.
using Grasshopper.Kernel;

namespace Grasshopper
{
    /// <summary>Application-wide objects.</summary>
    public static class Instances
    {
        /// <summary>The component server.</summary>
        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();

        /// <summary>Redraws canvas and viewports (nothing is drawn here).</summary>
        public static void RedrawAll()
        {
        }
    }

    /// <summary>Application settings.</summary>
    public static class CentralSettings
    {
        /// <summary>True when obsolete objects are marked on the canvas.</summary>
        public static bool CanvasObsoleteTags { get; set; } = true;
    }
}
