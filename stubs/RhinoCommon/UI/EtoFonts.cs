// Stand-in for RhinoCommon (the CAD host's API): the host's Eto fonts (needs an Eto platform). Plain replacement,
// see README.
using Eto.Drawing;

namespace Rhino.Resources
{
    /// <summary>Fonts of the host's Eto user interface.</summary>
    public static class EtoFonts
    {
        /// <summary>The normal user interface font.</summary>
        public static Font NormalFont => SystemFonts.Default();
    }
}
