// Stand-in for Grasshopper (the visual-programming host): the special-objects namespace, imported by the project
// but with no type used. Plain replacement, see README.
namespace Grasshopper.Kernel.Special
{
    internal static class Placeholder
    {
    }
}
