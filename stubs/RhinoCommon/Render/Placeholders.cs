// Stand-in for RhinoCommon (the CAD host's API): namespaces the plug-in imports without using any of their types.
// Plain replacement, see README.
namespace Rhino.Render
{
    internal static class Placeholder
    {
    }
}

namespace Rhino.Render.DataSources
{
    internal static class Placeholder
    {
    }
}

namespace Rhino.NodeInCode
{
    internal static class Placeholder
    {
    }
}

namespace Rhino.UI.Controls
{
    internal static class Placeholder
    {
    }
}

namespace Rhino.UI.Gumball
{
    internal static class Placeholder
    {
    }
}
