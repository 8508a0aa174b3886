// Stand-in for Grasshopper (the visual-programming host): goo, the values that flow between parameters, and the
// plain value types (text, number, integer, boolean, wrapped object). Plain replacement, see README.
using System;
using System.Globalization;
using GH_IO.Serialization;

namespace Grasshopper.Kernel.Types
{
    /// <summary>A value that flows between parameters.</summary>
    public interface IGH_Goo
    {
        /// <summary>True when the value is usable.</summary>
        bool IsValid { get; }

        /// <summary>Why the value is not valid.</summary>
        string IsValidWhyNot { get; }

        /// <summary>Name of the value type.</summary>
        string TypeName { get; }

        /// <summary>Description of the value type.</summary>
        string TypeDescription { get; }

        /// <summary>A copy of this value.</summary>
        IGH_Goo Duplicate();

        /// <summary>An editing proxy (none here).</summary>
        IGH_GooProxy EmitProxy();

        /// <summary>Takes a value from another object; false when it cannot.</summary>
        bool CastFrom(object source);

        /// <summary>Gives this value as another type; false when it cannot.</summary>
        bool CastTo<Q>(out Q target);

        /// <summary>The value handed to scripts.</summary>
        object ScriptVariable();

        /// <summary>Reads the value from a chunk.</summary>
        bool Read(GH_IReader reader);

        /// <summary>Writes the value to a chunk.</summary>
        bool Write(GH_IWriter writer);
    }

    /// <summary>An editing proxy of a goo (not used here).</summary>
    public interface IGH_GooProxy
    {
    }

    /// <summary>Base of goo holding a value of type T.</summary>
    public abstract class GH_Goo<T> : IGH_Goo
    {
        /// <summary>The held value.</summary>
        public virtual T Value { get; set; }

        /// <summary>True when a value is held.</summary>
        public virtual bool IsValid => Value != null;

        /// <inheritdoc/>
        public virtual string IsValidWhyNot => IsValid ? string.Empty : "No value";

        /// <inheritdoc/>
        public abstract string TypeName { get; }

        /// <inheritdoc/>
        public abstract string TypeDescription { get; }

        /// <inheritdoc/>
        public abstract IGH_Goo Duplicate();

        /// <inheritdoc/>
        public virtual IGH_GooProxy EmitProxy() => null;

        /// <summary>Takes a T, another goo's value, or a convertible primitive.</summary>
        public virtual bool CastFrom(object source)
        {
            if (source is IGH_Goo goo && !(source is T))
                source = goo.ScriptVariable();
            if (source is T t)
            {
                Value = t;
                return true;
            }
            if (GH_Convert.TryChangeType(source, out T converted))
            {
                Value = converted;
                return true;
            }
            return false;
        }

        /// <summary>Gives the value as Q when it is one or converts to one.</summary>
        public virtual bool CastTo<Q>(out Q target)
        {
            if (Value is Q q)
            {
                target = q;
                return true;
            }
            return GH_Convert.TryChangeType(Value, out target);
        }

        /// <inheritdoc/>
        public virtual object ScriptVariable() => Value;

        /// <inheritdoc/>
        public virtual bool Read(GH_IReader reader) => true;

        /// <inheritdoc/>
        public virtual bool Write(GH_IWriter writer) => true;

        /// <inheritdoc/>
        public override string ToString() => Value?.ToString() ?? "Null";
    }

    /// <summary>A text value.</summary>
    public class GH_String : GH_Goo<string>
    {
        /// <summary>An empty text.</summary>
        public GH_String()
        {
        }

        /// <summary>A text value.</summary>
        public GH_String(string value)
        {
            Value = value;
        }

        /// <inheritdoc/>
        public override string TypeName => "Text";

        /// <inheritdoc/>
        public override string TypeDescription => "A text value";

        /// <inheritdoc/>
        public override IGH_Goo Duplicate() => new GH_String(Value);
    }

    /// <summary>A number value.</summary>
    public class GH_Number : GH_Goo<double>
    {
        /// <summary>Zero.</summary>
        public GH_Number()
        {
        }

        /// <summary>A number value.</summary>
        public GH_Number(double value)
        {
            Value = value;
        }

        /// <inheritdoc/>
        public override string TypeName => "Number";

        /// <inheritdoc/>
        public override string TypeDescription => "A number value";

        /// <inheritdoc/>
        public override IGH_Goo Duplicate() => new GH_Number(Value);

        /// <inheritdoc/>
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>An integer value.</summary>
    public class GH_Integer : GH_Goo<int>
    {
        /// <summary>Zero.</summary>
        public GH_Integer()
        {
        }

        /// <summary>An integer value.</summary>
        public GH_Integer(int value)
        {
            Value = value;
        }

        /// <inheritdoc/>
        public override string TypeName => "Integer";

        /// <inheritdoc/>
        public override string TypeDescription => "An integer value";

        /// <inheritdoc/>
        public override IGH_Goo Duplicate() => new GH_Integer(Value);
    }

    /// <summary>A boolean value.</summary>
    public class GH_Boolean : GH_Goo<bool>
    {
        /// <summary>False.</summary>
        public GH_Boolean()
        {
        }

        /// <summary>A boolean value.</summary>
        public GH_Boolean(bool value)
        {
            Value = value;
        }

        /// <inheritdoc/>
        public override string TypeName => "Boolean";

        /// <inheritdoc/>
        public override string TypeDescription => "A boolean value";

        /// <inheritdoc/>
        public override IGH_Goo Duplicate() => new GH_Boolean(Value);
    }

    /// <summary>Wraps any object (another goo included) so it can flow through generic parameters.</summary>
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        /// <summary>An empty wrapper.</summary>
        public GH_ObjectWrapper()
        {
        }

        /// <summary>Wraps an object as it is.</summary>
        public GH_ObjectWrapper(object value)
        {
            Value = value;
        }

        /// <inheritdoc/>
        public override string TypeName => Value?.GetType().Name ?? "Object";

        /// <inheritdoc/>
        public override string TypeDescription => "A wrapped object";

        /// <inheritdoc/>
        public override IGH_Goo Duplicate() => new GH_ObjectWrapper(Value);

        /// <summary>Gives the wrapped object, or the wrapped goo's value, as Q.</summary>
        public override bool CastTo<Q>(out Q target)
        {
            if (base.CastTo(out target))
                return true;
            if (Value is IGH_Goo goo)
                return goo.CastTo(out target);
            return false;
        }
    }
}
