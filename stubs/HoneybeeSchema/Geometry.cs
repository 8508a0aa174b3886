// Stand-in for HoneybeeSchema (the building-model schema library): geometry data (Face3D, Mesh3D). Working replacement, see README.
using System.Collections.Generic;

namespace HoneybeeSchema
{
    /// <summary>A planar polygon: outer boundary points, optional holes.</summary>
    public class Face3D : HoneybeeObject
    {
        /// <summary>For JSON.</summary>
        private Face3D() { }

        /// <summary>A polygon from its boundary points (each [x, y, z]) and optional holes.</summary>
        public Face3D(List<List<double>> boundary, List<List<List<double>>> holes = null, object plane = null)
        {
            Boundary = boundary;
            Holes = holes;
        }

        /// <summary>Outer loop points, each [x, y, z].</summary>
        public List<List<double>> Boundary { get; set; }

        /// <summary>Hole loops.</summary>
        public List<List<List<double>>> Holes { get; set; }

        /// <summary>Deep copy.</summary>
        public Face3D DuplicateFace3D() => Duplicate<Face3D>();
    }

    /// <summary>A mesh: vertices, faces (3 or 4 vertex indices) and optional colours.</summary>
    public class Mesh3D : HoneybeeObject
    {
        /// <summary>For JSON.</summary>
        private Mesh3D() { }

        /// <summary>A mesh from vertices, faces and optional colours.</summary>
        public Mesh3D(List<List<double>> vertices, List<List<int>> faces, List<List<int>> colors = null)
        {
            Vertices = vertices;
            Faces = faces;
            Colors = colors;
        }

        /// <summary>Vertex points, each [x, y, z].</summary>
        public List<List<double>> Vertices { get; set; }

        /// <summary>Faces as vertex indices.</summary>
        public List<List<int>> Faces { get; set; }

        /// <summary>Optional colours, one per face or vertex, each [r, g, b] (0-255).</summary>
        public List<List<int>> Colors { get; set; }

        /// <summary>Deep copy.</summary>
        public Mesh3D DuplicateMesh3D() => Duplicate<Mesh3D>();

        /// <summary>Reads from JSON.</summary>
        public static Mesh3D FromJson(string json) => FromJson<Mesh3D>(json);
    }
}
