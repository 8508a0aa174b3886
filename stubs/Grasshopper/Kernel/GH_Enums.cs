// Stand-in for Grasshopper (the visual-programming host): enumerations, event arguments and instance descriptions
// of the kernel. Plain replacement, see README.
using System;

namespace Grasshopper.Kernel
{
    /// <summary>Toolbar placement of an object.</summary>
    [Flags]
    public enum GH_Exposure
    {
        /// <summary>Not shown on the toolbar.</summary>
        hidden = -1,
        /// <summary>First toolbar group.</summary>
        primary = 2,
        /// <summary>Second toolbar group.</summary>
        secondary = 4,
        /// <summary>Fourth toolbar group.</summary>
        quarternary = 16,
    }

    /// <summary>How a parameter hands its data to a solution.</summary>
    public enum GH_ParamAccess
    {
        /// <summary>One item per solution.</summary>
        item,
        /// <summary>All items as a list.</summary>
        list,
    }

    /// <summary>Severity of a runtime message.</summary>
    public enum GH_RuntimeMessageLevel
    {
        /// <summary>A remark.</summary>
        Remark,
        /// <summary>A warning.</summary>
        Warning,
        /// <summary>An error.</summary>
        Error,
    }

    /// <summary>Result of asking the user for values.</summary>
    public enum GH_GetterResult
    {
        /// <summary>Values were given.</summary>
        success,
        /// <summary>The user cancelled.</summary>
        cancel,
    }

    /// <summary>Side of a component a parameter is on.</summary>
    public enum GH_ParameterSide
    {
        /// <summary>Inputs.</summary>
        Input,
        /// <summary>Outputs.</summary>
        Output,
    }

    /// <summary>Kind of change of a document object.</summary>
    public enum GH_ObjectEventType
    {
        /// <summary>The nickname changed.</summary>
        NickName,
        /// <summary>The preview state changed.</summary>
        Preview,
    }

    /// <summary>Data tree mapping of a parameter.</summary>
    public enum GH_DataMapping
    {
        /// <summary>Data kept as it is.</summary>
        None,
        /// <summary>All branches merged into one.</summary>
        Flatten,
        /// <summary>Each item in its own branch.</summary>
        Graft,
    }

    /// <summary>How a component is drawn on the canvas.</summary>
    public enum GH_IconDisplayMode
    {
        /// <summary>As the application settings say (names here).</summary>
        application,
        /// <summary>With its nickname.</summary>
        name,
        /// <summary>With its icon.</summary>
        icon,
    }

    /// <summary>Direction in which state tags are laid out.</summary>
    public enum GH_StateTagLayoutDirection
    {
        /// <summary>Left to right.</summary>
        Horizontal,
    }

    /// <summary>What a plug-in assembly's priority load asks the host to do next.</summary>
    public enum GH_LoadingInstruction
    {
        /// <summary>Go on loading the assembly.</summary>
        Proceed,
        /// <summary>Stop loading the assembly.</summary>
        Abort,
    }

    /// <summary>Arguments of a document object's change event.</summary>
    public class GH_ObjectChangedEventArgs : EventArgs
    {
        /// <summary>Creates the arguments.</summary>
        public GH_ObjectChangedEventArgs(GH_ObjectEventType type)
        {
            Type = type;
        }

        /// <summary>Kind of change.</summary>
        public GH_ObjectEventType Type { get; }
    }

    /// <summary>Handles a document object's change event.</summary>
    public delegate void GH_ObjectChangedEventHandler(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e);

    /// <summary>Names of a document object.</summary>
    public class GH_InstanceDescription
    {
        /// <summary>Name.</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>Short name.</summary>
        public string NickName { get; set; } = string.Empty;

        /// <summary>Description.</summary>
        public string Description { get; set; } = string.Empty;
    }
}
