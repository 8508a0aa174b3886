/*
 * Public enum of three change states: removed, added and updated.
 */
namespace Zaldetec.RH.UI
{
    public enum DiffEnum
    {
        Removed,
        Added,
        Updated
    }
}
