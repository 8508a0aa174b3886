/*
 * Exposes reference validity flags, a Rhino object ID and a Python object.
 */
namespace Zaldetec.HB.GH
{
    public interface IGH_HBRefObjGoo
    {
        bool IsValidRHRef { get; }
        bool IsValidGHRef { get; }
        System.Guid RefRhinoID { get; }
        object RefPythonObj { get; }
    }
}
