// Stand-in for RhinoCommon (the CAD host's API): custom document objects a plug-in derives from. Plain
// replacement, see README.
using Rhino.Geometry;

namespace Rhino.DocObjects.Custom
{
    /// <summary>Base of plug-in defined brep objects.</summary>
    public abstract class CustomBrepObject : BrepObject
    {
        /// <summary>An object without geometry yet.</summary>
        protected CustomBrepObject()
        {
        }

        /// <summary>An object holding a brep.</summary>
        protected CustomBrepObject(Brep brep) : base(brep)
        {
        }
    }

    /// <summary>Base of plug-in defined mesh objects.</summary>
    public abstract class CustomMeshObject : MeshObject
    {
        /// <summary>An object without geometry yet.</summary>
        protected CustomMeshObject()
        {
        }

        /// <summary>An object holding a mesh.</summary>
        protected CustomMeshObject(Mesh mesh) : base(mesh)
        {
        }
    }

    /// <summary>Base of plug-in defined point objects.</summary>
    public abstract class CustomPointObject : PointObject
    {
        /// <summary>An object without geometry yet.</summary>
        protected CustomPointObject()
        {
        }

        /// <summary>An object holding a point.</summary>
        protected CustomPointObject(Point point) : base(point)
        {
        }
    }
}
