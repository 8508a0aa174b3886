/*
 * Wraps a reference to a point object for Grasshopper, held as a Rhino object Guid, as a runtime
 * Python object, or both. The Guid comes from the constructor or from Read. CastFrom stores a
 * Python object whose type PythonObjectHelper can name. The goo is valid if either one is present,
 * and Write adds only the Guid to the base data.
 */
using System;

using Rhino;
using Rhino.Display;
using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using GH_IO.Serialization;

using Core;
using Grasshopper;

namespace Zaldetec.HB.GH
{
    public class GH_HBRefPointObjGoo : GH_GeometricGoo<Point3d>, IGH_HBRefObjGoo
    {
        private Guid _refId;

        public string POTypeName { get; private set; }

        public override Guid ReferenceID { get => _refId; }

        public override string TypeName => POTypeName;

        public override string TypeDescription => $"Pollination {POTypeName} object";

        /// <summary>
        /// A default-constructed goo has an empty Guid and no Python object, so it stays invalid
        /// until Read or CastFrom fills one of them.
        /// </summary>
        public override bool IsValid => IsValidRHRef || IsValidGHRef;

        public bool IsValidRHRef => ReferenceID != Guid.Empty;

        public bool IsValidGHRef => _runtimePythonObj != null;

        public Guid RefRhinoID => ReferenceID;

        public object RefPythonObj => _runtimePythonObj;

        public override BoundingBox Boundingbox => BoundingBox.Empty;

        private object _runtimePythonObj = null;

        public GH_HBRefPointObjGoo() : base() { }

        public GH_HBRefPointObjGoo(Guid id, string typeName)
        {
            _refId = id;
            POTypeName = typeName;
        }

        /// <summary>
        /// Copies the Guid and type name only; the new goo's Python object field starts null, so
        /// the copy is valid only through its Guid.
        /// </summary>
        public GH_HBRefPointObjGoo(GH_HBRefPointObjGoo other) : this(other.ReferenceID, other.POTypeName) { }

        public override string ToString() => IsValidGHRef ? _runtimePythonObj.ToString() : $"Referenced {POTypeName}";

        public IGH_Goo Duplicate()
        {
            return new GH_HBRefPointObjGoo(this);
        }

        public override bool LoadGeometry(RhinoDoc doc)
        {
            return true;
        }

        /// <summary>
        /// A null or empty type name from PythonObjectHelper rejects the cast and leaves the goo as
        /// it was; on success both the type name and the stored object are replaced.
        /// </summary>
        public override bool CastFrom(object source)
        {
            string objType = PythonObjectHelper.GetPythonObjectType(source);
            if (!string.IsNullOrEmpty(objType))
            {
                POTypeName = objType;
                _runtimePythonObj = source;
                return true;
            }
            else
                return false;
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new GH_HBRefPointObjGoo(this);
        }

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            throw new NotImplementedException();
        }

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            throw new NotImplementedException();
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Restores the Guid that Write saved under "id", so the key must match in both methods.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            _refId = reader.GetGuid("id");
            return base.Read(reader);
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetGuid("id", _refId);
            return base.Write(writer);
        }
    }
}
