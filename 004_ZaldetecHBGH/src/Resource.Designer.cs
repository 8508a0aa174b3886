using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Zaldetec.HB.GH
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resource
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resource() { }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    var temp = new ResourceManager("Pollination.HB.GH.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        private static Bitmap GetBitmap(string name) => (Bitmap)ResourceManager.GetObject(name, resourceCulture);

        internal static Bitmap Aperture => GetBitmap("Aperture");
        internal static Bitmap ConstructionSet => GetBitmap("ConstructionSet");
        internal static Bitmap Door => GetBitmap("Door");
        internal static Bitmap EnergyMaterial => GetBitmap("EnergyMaterial");
        internal static Bitmap Face => GetBitmap("Face");
        internal static Bitmap MetalMaterial => GetBitmap("MetalMaterial");
        internal static Bitmap Model => GetBitmap("Model");
        internal static Bitmap ModifierSet => GetBitmap("ModifierSet");
        internal static Bitmap OpaqueConstruction => GetBitmap("OpaqueConstruction");
        internal static Bitmap ProgramType => GetBitmap("ProgramType");
        internal static Bitmap Room => GetBitmap("Room");
        internal static Bitmap Schedule => GetBitmap("Schedule");
        internal static Bitmap SensorGrid => GetBitmap("SensorGrid");
        internal static Bitmap Shade => GetBitmap("Shade");
        internal static Bitmap View => GetBitmap("View");
        internal static Bitmap WindowConstruction => GetBitmap("WindowConstruction");
    }
}
