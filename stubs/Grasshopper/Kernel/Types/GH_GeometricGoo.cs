// Stand-in for Grasshopper (the visual-programming host): geometric goo (values with a bounding box that can be
// transformed) and the Brep and Mesh goo that can refer to a document object by id. Plain replacement, see README.
using System;
using GH_IO.Serialization;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>Goo holding geometry.</summary>
    public interface IGH_GeometricGoo : IGH_Goo
    {
        /// <summary>World bounding box of the geometry.</summary>
        BoundingBox Boundingbox { get; }
    }

    /// <summary>Base of goo holding geometry of type T, possibly referring to a document object.</summary>
    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        /// <summary>Id of the referenced document object (empty when not referenced).</summary>
        public virtual Guid ReferenceID { get; set; }

        /// <inheritdoc/>
        public abstract BoundingBox Boundingbox { get; }

        /// <summary>A copy of this goo.</summary>
        public override IGH_Goo Duplicate() => DuplicateGeometry();

        /// <summary>A copy of this goo and its geometry.</summary>
        public abstract IGH_GeometricGoo DuplicateGeometry();

        /// <summary>Bounding box of the transformed geometry.</summary>
        public abstract BoundingBox GetBoundingBox(Transform xform);

        /// <summary>A transformed copy.</summary>
        public abstract IGH_GeometricGoo Transform(Transform xform);

        /// <summary>A morphed copy.</summary>
        public abstract IGH_GeometricGoo Morph(SpaceMorph xmorph);

        /// <summary>Loads referenced geometry from a document.</summary>
        public virtual bool LoadGeometry(RhinoDoc doc) => true;

        /// <summary>Reads the reference id.</summary>
        public override bool Read(GH_IReader reader)
        {
            if (reader.ItemExists("RefID"))
                ReferenceID = reader.GetGuid("RefID");
            return base.Read(reader);
        }

        /// <summary>Writes the reference id.</summary>
        public override bool Write(GH_IWriter writer)
        {
            writer.SetGuid("RefID", ReferenceID);
            return base.Write(writer);
        }

        /// <summary>A copy of a geometry, transformed when a transform is given.</summary>
        internal static G Copy<G>(G geometry, Transform? xform = null) where G : GeometryBase
        {
            var copy = (G)geometry?.Duplicate();
            if (copy != null && xform.HasValue)
                copy.Transform(xform.Value);
            return copy;
        }
    }

    /// <summary>Goo holding a Brep, or referring to a document Brep by id.</summary>
    public class GH_Brep : GH_GeometricGoo<Brep>
    {
        /// <summary>An empty Brep goo.</summary>
        public GH_Brep()
        {
        }

        /// <summary>A goo referring to a document object.</summary>
        public GH_Brep(Guid id)
        {
            ReferenceID = id;
        }

        /// <summary>A copy of another Brep goo.</summary>
        public GH_Brep(GH_Brep other)
        {
            Value = Copy(other.Value);
            ReferenceID = other.ReferenceID;
        }

        /// <inheritdoc/>
        public override string TypeName => "Brep";

        /// <inheritdoc/>
        public override string TypeDescription => "A boundary representation";

        /// <inheritdoc/>
        public override BoundingBox Boundingbox => Value?.GetBoundingBox(true) ?? BoundingBox.Empty;

        /// <inheritdoc/>
        public override IGH_Goo Duplicate() => new GH_Brep(this);

        /// <inheritdoc/>
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Brep(this);

        /// <inheritdoc/>
        public override BoundingBox GetBoundingBox(Transform xform) => Copy(Value, xform)?.GetBoundingBox(true) ?? BoundingBox.Empty;

        /// <inheritdoc/>
        public override IGH_GeometricGoo Transform(Transform xform) => new GH_Brep { Value = Copy(Value, xform) };

        /// <summary>A copy (no morphs are applied here).</summary>
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => new GH_Brep(this);
    }

    /// <summary>Goo holding a Mesh, or referring to a document mesh by id.</summary>
    public class GH_Mesh : GH_GeometricGoo<Mesh>
    {
        /// <summary>An empty Mesh goo.</summary>
        public GH_Mesh()
        {
        }

        /// <summary>A goo referring to a document object.</summary>
        public GH_Mesh(Guid id)
        {
            ReferenceID = id;
        }

        /// <summary>A copy of another Mesh goo.</summary>
        public GH_Mesh(GH_Mesh other)
        {
            Value = Copy(other.Value);
            ReferenceID = other.ReferenceID;
        }

        /// <inheritdoc/>
        public override string TypeName => "Mesh";

        /// <inheritdoc/>
        public override string TypeDescription => "A polygon mesh";

        /// <inheritdoc/>
        public override BoundingBox Boundingbox => Value?.GetBoundingBox(true) ?? BoundingBox.Empty;

        /// <inheritdoc/>
        public override IGH_Goo Duplicate() => new GH_Mesh(this);

        /// <inheritdoc/>
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Mesh(this);

        /// <inheritdoc/>
        public override BoundingBox GetBoundingBox(Transform xform) => Copy(Value, xform)?.GetBoundingBox(true) ?? BoundingBox.Empty;

        /// <inheritdoc/>
        public override IGH_GeometricGoo Transform(Transform xform) => new GH_Mesh { Value = Copy(Value, xform) };

        /// <summary>A copy (no morphs are applied here).</summary>
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => new GH_Mesh(this);
    }
}
