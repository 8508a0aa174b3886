using HoneybeeSchema;
using System;
using System.Globalization;
using System.IO;
using Zaldetec.UI.Info;

namespace Pollination.RhinoHandlers
{
    /// <summary>
    /// Turns a value given on the Rhino side into the value a recipe input takes.
    /// </summary>
    public class RhinoHandlerChecker
    {
        /// <summary>
        /// The one checker the components share.
        /// </summary>
        public static RhinoHandlerChecker Instance { get; } = new RhinoHandlerChecker();

        /// <summary>
        /// A Honeybee object becomes its JSON, saved to a file for a path input; numbers are written
        /// in the invariant culture and booleans in lower case, as the recipe specs read them.
        /// Anything else is given back as it is.
        /// </summary>
        public object CheckWithHandlers(object value, InputArgumentInfo input)
        {
            switch (value)
            {
                case HoneybeeObject hb when input.IsPathType():
                    var path = Path.Combine(Path.GetTempPath(), $"{input.Name}_{Guid.NewGuid():N}.json");
                    File.WriteAllText(path, hb.ToJson());
                    return path;
                case HoneybeeObject hb:
                    return hb.ToJson();
                case bool b:
                    return b ? "true" : "false";
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value;
            }
        }
    }
}
