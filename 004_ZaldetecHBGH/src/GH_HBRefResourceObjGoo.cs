/*
 * Carries a runtime Python resource object through Grasshopper with no Rhino reference behind it:
 * the Rhino Guid is always empty, and validity depends only on the stored object being non-null.
 * CastFrom always refuses, so instances come only from the two-argument or copy constructor.
 * ScriptVariable hands scripts the raw stored object.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using GH_IO.Serialization;

using Core;

using System;

namespace Zaldetec.HB.GH
{
    public class GH_HBRefResourceObjGoo : IGH_Goo, IGH_HBRefObjGoo
    {
        /// <summary>
        /// Label used only when the parameterless constructor runs; the other constructors replace
        /// it.
        /// </summary>
        public string POTypeName { get; private set; } = "Resource Data";

        public string TypeName => POTypeName;

        public string TypeDescription => "Pollination " + POTypeName;

        public bool IsValid => IsValidGHRef;

        public bool IsValidRHRef => false;

        public bool IsValidGHRef => _runtimePythonObj != null;

        public object RefPythonObj => _runtimePythonObj;

        public string IsValidWhyNot => throw new NotImplementedException();

        public Guid RefRhinoID => Guid.Empty;

        private object _runtimePythonObj = null;

        public GH_HBRefResourceObjGoo() : base() { }

        public GH_HBRefResourceObjGoo(string typeName, object pythonObj)
        {
            POTypeName = typeName;
            _runtimePythonObj = pythonObj;
        }

        /// <summary>
        /// The copy shares the same Python object reference rather than cloning it.
        /// </summary>
        public GH_HBRefResourceObjGoo(GH_HBRefResourceObjGoo other) : this(other.POTypeName, other._runtimePythonObj) { }

        public override string ToString() => _runtimePythonObj?.ToString();

        public IGH_Goo Duplicate()
        {
            return new GH_HBRefResourceObjGoo(this);
        }

        public IGH_GooProxy EmitProxy()
        {
            throw new NotImplementedException();
        }

        public bool CastTo<T>(out T target)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Scripts receive the unwrapped Python object, or null for an empty goo.
        /// </summary>
        public object ScriptVariable()
        {
            return _runtimePythonObj;
        }

        public bool CastFrom(object source)
        {
            return false;
        }

        public bool Write(GH_IWriter writer)
        {
            return true;
        }

        public bool Read(GH_IReader reader)
        {
            return true;
        }
    }
}
