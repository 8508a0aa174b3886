using Pollination.RhinoHandlers;
using PollinationSDK;
using PollinationSDK.Interface.Io.Inputs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zaldetec.UI.Info
{
    /// <summary>
    /// One recipe input as shown on a platform.
    /// </summary>
    public class InputArgumentInfo
    {
        /// <summary>
        /// The recipe input.
        /// </summary>
        public IDag DagInput { get; }

        /// <summary>
        /// Platform whose alias of the input is shown.
        /// </summary>
        public string Platform { get; }

        /// <summary>
        /// The input's alias on the platform, or null when it has none.
        /// </summary>
        IAlias Alias => DagInput.Alias?.OfType<IAlias>().FirstOrDefault(e => e.Platform?.Contains(Platform) == true);

        /// <summary>
        /// Name shown on the platform: the alias name, else the recipe input name.
        /// </summary>
        public string Name => Alias?.Name ?? DagInput.Name;

        /// <summary>
        /// Description shown on the platform, with the default value when there is one.
        /// </summary>
        public string FullDescription => (Alias?.Description ?? DagInput.Description)
            + (DefaultValue == null ? "" : $"\nDefault: {DefaultValue}");

        /// <summary>
        /// Default value of the recipe input, as read from the recipe, or null.
        /// </summary>
        public dynamic DefaultValue => DagInput.Default;

        /// <summary>
        /// Whether the input takes a list.
        /// </summary>
        public bool IsList => DagInput is DAGArrayInput;

        /// <summary>
        /// Whether a value must be given.
        /// </summary>
        public bool Required => DagInput.Required;

        /// <summary>
        /// Kind of value the input takes.
        /// </summary>
        public UIInputType UIInputType => DagInput.ToUIType();

        public InputArgumentInfo(IDag input, string platform)
        {
            DagInput = input;
            Platform = platform;
        }

        /// <summary>
        /// Whether the input takes a file or folder.
        /// </summary>
        public bool IsPathType() => UIInputType == UIInputType.File || UIInputType == UIInputType.Folder || UIInputType == UIInputType.Path;

        /// <summary>
        /// Turns a platform value into the input's value through the checker, and throws when a
        /// single value does not meet the input's spec (paths are checked by ValidatePathInputs).
        /// </summary>
        public object CheckAndValidate(object value, RhinoHandlerChecker checker)
        {
            var checkedValue = checker.CheckWithHandlers(value, this);
            if (checkedValue != null && !IsList && !IsPathType())
            {
                DagInput.ValidateWithSpec(checkedValue.ToString());
            }
            return checkedValue;
        }

        /// <summary>
        /// Gives the paths back as they are, throwing when one of a path input's paths does not
        /// exist on this machine; values of other inputs and blank entries pass unchecked.
        /// </summary>
        public IEnumerable<string> ValidatePathInputs(IEnumerable<string> inputs)
        {
            foreach (var path in inputs)
            {
                if (IsPathType() && !string.IsNullOrWhiteSpace(path) && !File.Exists(path) && !Directory.Exists(path))
                {
                    throw new ArgumentException($"Input [{Name}]: the path {path} does not exist.");
                }
                yield return path;
            }
        }
    }
}
