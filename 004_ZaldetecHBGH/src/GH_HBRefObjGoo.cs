/*
 * Two Grasshopper goo types, one built on GH_Brep and one on GH_Mesh, each hold either a reference
 * to a Rhino document object by id or a Honeybee Python object received through casting, along
 * with the entity type name. The Rhino path is set through the (id, typeName) constructor that
 * GH_HBRefObjGetter uses. The Python path is set by CastFrom. A goo counts as valid when either is
 * present, and ToString prefers the Python object's own text.
 */
using System;

namespace Zaldetec.HB.GH
{
    // This is a class to hold an reference Rhino object with a Python PO object

    // For now we haven't had any use cases to deal with such stuff
    public class GH_HBRefBrepObjGoo : Grasshopper.Kernel.Types.GH_Brep, IGH_HBRefObjGoo
    {
        public string POTypeName { get; private set; }
        public override string TypeName => this.POTypeName;
        public override string TypeDescription => "Zaldetec " + this.POTypeName + " object";
        /// <summary>
        /// An empty goo from the parameterless constructor has neither a non-empty reference id nor
        /// a Python object, so it is invalid.
        /// </summary>
        public override bool IsValid => IsValidRHRef || IsValidGHRef;

        public bool IsValidRHRef => this.ReferenceID != Guid.Empty;

        public bool IsValidGHRef => this._runtimePythonObj != null;
        public Guid RefRhinoID => this.ReferenceID;
        public object RefPythonObj => _runtimePythonObj;


        // a guard that doesn't cache anything but runtime pythonobj
        // in order not to brake python side
        private object _runtimePythonObj = null;

        public GH_HBRefBrepObjGoo() { }

        public GH_HBRefBrepObjGoo(Guid id, string typeName) : base(id)
        {
            this.POTypeName = typeName;
        }

        public GH_HBRefBrepObjGoo(GH_HBRefBrepObjGoo other) : base(other)
        {
            this.POTypeName = other.POTypeName;
        }

        /// <summary>
        /// Example: a goo created from a picked Rhino object with typeName "Face" and no Python
        /// object prints "Referenced Face".
        /// </summary>
        public override string ToString() => (this.IsValidGHRef) ? _runtimePythonObj.ToString() : $"Referenced {this.POTypeName}";

        public override Grasshopper.Kernel.Types.IGH_Goo Duplicate()
        {
            return new GH_HBRefBrepObjGoo(this);
        }

        public override bool CastFrom(object source)
        {
            // Any source for which GetPythonObjectType yields a null or empty name is rejected,
            // leaving this goo unchanged. On success, the reference id held by the base type is
            // left as it was.
            var objType = Core.PythonObjectHelper.GetPythonObjectType(source);
            if (!String.IsNullOrEmpty(objType))
            {
                this.POTypeName = objType;
                this._runtimePythonObj = source;
                return true;
            }
            else return false;
        }
    }

    public class GH_HBRefMeshObjGoo : Grasshopper.Kernel.Types.GH_Mesh, IGH_HBRefObjGoo
    {
        public string POTypeName { get; private set; }
        public override string TypeName => this.POTypeName;
        public override string TypeDescription => "Zaldetec " + this.POTypeName + " object";
        /// <summary>
        /// Same validity rule as the brep goo: a non-empty reference id or a held Python object.
        /// </summary>
        public override bool IsValid => IsValidRHRef || IsValidGHRef;

        public bool IsValidRHRef => this.ReferenceID != Guid.Empty;

        public bool IsValidGHRef => this._runtimePythonObj != null;
        public Guid RefRhinoID => this.ReferenceID;
        public object RefPythonObj => _runtimePythonObj;

        // a guard that doesn't cache anything but runtime pythonobj
        // in order not to brake python side
        private object _runtimePythonObj = null;

        public GH_HBRefMeshObjGoo() { }

        public GH_HBRefMeshObjGoo(Guid id, string typeName) : base(id)
        {
            this.POTypeName = typeName;
        }

        public GH_HBRefMeshObjGoo(GH_HBRefMeshObjGoo other) : base(other)
        {
            this.POTypeName = other.POTypeName;
        }

        public override string ToString() => (this.IsValidGHRef) ? _runtimePythonObj.ToString() : $"Referenced {this.POTypeName}";

        public override Grasshopper.Kernel.Types.IGH_Goo Duplicate()
        {
            return new GH_HBRefMeshObjGoo(this);
        }

        public override bool CastFrom(object source)
        {
            var objType = Core.PythonObjectHelper.GetPythonObjectType(source);
            if (!String.IsNullOrEmpty(objType))
            {
                this.POTypeName = objType;
                this._runtimePythonObj = source;
                return true;
            }
            else return false;
        }
    }
}
