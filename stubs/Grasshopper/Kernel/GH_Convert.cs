// Stand-in for Grasshopper (the visual-programming host): conversions between values, goo and drawing types.
// Plain replacement, see README.
using System;
using System.Drawing;
using System.Globalization;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    /// <summary>Conversions used by components and attributes.</summary>
    public static class GH_Convert
    {
        /// <summary>Rounds a point to whole pixels.</summary>
        public static Point ToPoint(PointF point) => Point.Round(point);

        /// <summary>Rounds a rectangle to whole pixels.</summary>
        public static Rectangle ToRectangle(RectangleF rectangle) => Rectangle.Round(rectangle);

        /// <summary>Converts a primitive (number, text, boolean) to another primitive type.</summary>
        internal static bool TryChangeType<Q>(object value, out Q target)
        {
            target = default(Q);
            var type = Nullable.GetUnderlyingType(typeof(Q)) ?? typeof(Q);
            if (!(value is IConvertible) || !(type.IsPrimitive || type == typeof(string) || type == typeof(decimal)))
                return false;
            try
            {
                target = (Q)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return false;
            }
        }

        /// <summary>Wraps a plain value in the matching goo (objects of other types in a GH_ObjectWrapper).</summary>
        internal static IGH_Goo ToGoo(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case IGH_Goo goo:
                    return goo;
                case string s:
                    return new GH_String(s);
                case bool b:
                    return new GH_Boolean(b);
                case int i:
                    return new GH_Integer(i);
                case double d:
                    return new GH_Number(d);
                default:
                    return new GH_ObjectWrapper(value);
            }
        }

        /// <summary>Gives a stored item as Q: as it is, wrapped, through the goo's CastTo, or through a new Q's CastFrom.</summary>
        internal static bool TryCast<Q>(object item, out Q target)
        {
            target = default(Q);
            if (item is Q q)
            {
                target = q;
                return true;
            }
            if (item == null)
                return false;
            if (typeof(Q) == typeof(GH_ObjectWrapper))
            {
                target = (Q)(object)new GH_ObjectWrapper(item);
                return true;
            }
            if (item is IGH_Goo goo && goo.CastTo(out target))
                return true;
            if (typeof(IGH_Goo).IsAssignableFrom(typeof(Q)) && !typeof(Q).IsAbstract && typeof(Q).GetConstructor(Type.EmptyTypes) != null)
            {
                var created = (IGH_Goo)Activator.CreateInstance(typeof(Q));
                if (created.CastFrom(item))
                {
                    target = (Q)created;
                    return true;
                }
            }
            return TryChangeType(item, out target);
        }
    }
}
