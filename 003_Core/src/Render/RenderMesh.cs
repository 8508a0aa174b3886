/*
 * Wraps a display material and one mesh as a render item that is drawn shaded. Both constructors
 * paint every vertex in the material's diffuse colour unless the material is two-sided. The second
 * constructor first joins several meshes into a new one, and Duplicate copies the mesh but shares
 * the material.
 */
using System.Collections.Generic;
using System.Linq;

using Rhino.Display;
using Rhino.Geometry;

namespace Core.Render
{
    public class RenderMesh : IRenderItem
    {
        public DisplayMaterial MeshMaterial { get; }

        GeometryBase IRenderItem.Geometry => Mesh;
        public Mesh Mesh { get; }

        public RenderMesh(DisplayMaterial material, Mesh mesh)
        {
            MeshMaterial = material;
            if (!material.IsTwoSided)
            {
                // Recolours the passed mesh itself, not a copy.
                mesh.VertexColors.CreateMonotoneMesh(material.Diffuse);
            }
            Mesh = mesh;
        }

        public RenderMesh(DisplayMaterial material, IEnumerable<Mesh> meshes)
        {
            MeshMaterial = material;
            Mesh mergedMesh = new Mesh();
            // The source meshes are left unchanged; an empty sequence gives an empty mesh.
            mergedMesh.Append(meshes);
            if (!material.IsTwoSided)
            {
                mergedMesh.VertexColors.CreateMonotoneMesh(material.Diffuse);
            }
            Mesh = mergedMesh;
        }

        /// <summary>
        /// The material is shared by reference, so a later Transparency change still reaches the
        /// copy; the constructor recolours the new mesh in the same diffuse colour.
        /// </summary>
        public IRenderItem Duplicate() => new RenderMesh(MeshMaterial, Mesh.DuplicateMesh());

        public bool Render(Rhino.Display.DrawEventArgs e) => Render(e.Display);

        /// <summary>
        /// Returns false and draws nothing when the mesh or the material is missing.
        /// </summary>
        public bool Render(Rhino.Display.DisplayPipeline dp)
        {
            if (Mesh == null)
            {
                return false;
            }
            if (MeshMaterial == null)
            {
                return false;
            }

            dp.DrawMeshShaded(Mesh, MeshMaterial);

            return true;
        }
    }
}
