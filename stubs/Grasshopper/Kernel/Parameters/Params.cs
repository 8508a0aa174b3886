// Stand-in for Grasshopper (the visual-programming host): the standard text, number, integer, boolean, generic and
// script-variable parameters. Plain replacement, see README.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
    /// <summary>A text parameter.</summary>
    public class Param_String : GH_PersistentParam<GH_String>
    {
        /// <summary>Creates a text parameter.</summary>
        public Param_String()
            : base(new GH_InstanceDescription { Name = "Text", NickName = "Txt", Description = "Contains a collection of text fragments" })
        {
        }

        /// <inheritdoc/>
        public override Guid ComponentGuid => new Guid("38c51d8d-6152-4d10-97fa-dd24ba040b7f");
    }

    /// <summary>A number parameter.</summary>
    public class Param_Number : GH_PersistentParam<GH_Number>
    {
        /// <summary>Creates a number parameter.</summary>
        public Param_Number()
            : base(new GH_InstanceDescription { Name = "Number", NickName = "Num", Description = "Contains a collection of numbers" })
        {
        }

        /// <inheritdoc/>
        public override Guid ComponentGuid => new Guid("94e7fcfe-d39b-465d-a2f8-e722a5c1124c");
    }

    /// <summary>An integer parameter.</summary>
    public class Param_Integer : GH_PersistentParam<GH_Integer>
    {
        /// <summary>Creates an integer parameter.</summary>
        public Param_Integer()
            : base(new GH_InstanceDescription { Name = "Integer", NickName = "Int", Description = "Contains a collection of integers" })
        {
        }

        /// <inheritdoc/>
        public override Guid ComponentGuid => new Guid("5103df81-458b-4f81-ac2b-119ba04eed11");
    }

    /// <summary>A boolean parameter.</summary>
    public class Param_Boolean : GH_PersistentParam<GH_Boolean>
    {
        /// <summary>Creates a boolean parameter.</summary>
        public Param_Boolean()
            : base(new GH_InstanceDescription { Name = "Boolean", NickName = "Bool", Description = "Contains a collection of booleans" })
        {
        }

        /// <inheritdoc/>
        public override Guid ComponentGuid => new Guid("74e168df-a0dd-40ac-bb68-4f654f72177d");
    }

    /// <summary>A parameter for any data (plain values are wrapped in goo).</summary>
    public class Param_GenericObject : GH_PersistentParam<IGH_Goo>
    {
        /// <summary>Creates a generic parameter.</summary>
        public Param_GenericObject()
            : base(new GH_InstanceDescription { Name = "Generic Data", NickName = "Data", Description = "Contains a collection of generic data" })
        {
        }

        /// <inheritdoc/>
        public override Guid ComponentGuid => new Guid("07ae0419-c7d0-4a8d-ab3c-ef8ebe4d8983");
    }

    /// <summary>A parameter of a script component (any data, no persistent data).</summary>
    public class Param_ScriptVariable : GH_Param<IGH_Goo>
    {
        /// <summary>Creates a script variable parameter.</summary>
        public Param_ScriptVariable()
            : base(new GH_InstanceDescription { Name = "Variable", NickName = "x", Description = "Script variable" })
        {
        }

        /// <inheritdoc/>
        public override Guid ComponentGuid => new Guid("1b85c2a5-ae21-48b0-bc65-f7d6314c4588");
    }
}
