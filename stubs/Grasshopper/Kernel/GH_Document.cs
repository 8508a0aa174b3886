// Stand-in for Grasshopper (the visual-programming host): the document, undo records (plain), plug-in assembly
// info and priority, and the component server that loads plug-in assemblies. Plain replacement, see README.
// Host side: GH_ComponentServer.LoadAssembly, ComponentTypes, CreateComponent.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace Grasshopper.Kernel
{
    /// <summary>A definition: the objects placed on the canvas.</summary>
    public class GH_Document
    {
        /// <summary>The objects, in the order they were added.</summary>
        public List<IGH_DocumentObject> Objects { get; } = new List<IGH_DocumentObject>();

        /// <summary>Undo records (plain).</summary>
        public GH_UndoUtil UndoUtil { get; } = new GH_UndoUtil();

        /// <summary>Adds an object and tells it (AddedToDocument).</summary>
        public bool AddObject(IGH_DocumentObject docObject, bool update)
        {
            if (docObject == null || Objects.Contains(docObject))
                return false;
            Objects.Add(docObject);
            if (docObject is GH_DocumentObject obj)
            {
                obj.Document = this;
                obj.AddedToDocument(this);
            }
            return true;
        }

        /// <summary>Forgets cached references to document geometry (none are cached here).</summary>
        public void ClearReferenceTable()
        {
        }
    }

    /// <summary>Records undo steps (nothing is recorded here).</summary>
    public class GH_UndoUtil
    {
        /// <summary>Records a change of an object's preview state.</summary>
        public void RecordPreviewEvent(string name, IGH_PreviewObject obj)
        {
        }
    }

    /// <summary>Describes a plug-in assembly.</summary>
    public abstract class GH_AssemblyInfo
    {
        /// <summary>Name.</summary>
        public virtual string Name => GetType().Assembly.GetName().Name;

        /// <summary>Icon.</summary>
        public virtual Bitmap Icon => null;

        /// <summary>Description.</summary>
        public virtual string Description => string.Empty;

        /// <summary>Identifies the assembly.</summary>
        public virtual Guid Id => Guid.Empty;

        /// <summary>Author.</summary>
        public virtual string AuthorName => string.Empty;

        /// <summary>Author's contact.</summary>
        public virtual string AuthorContact => string.Empty;
    }

    /// <summary>Code run when a plug-in assembly loads, before its components.</summary>
    public abstract class GH_AssemblyPriority
    {
        /// <summary>Prepares the plug-in; says whether loading goes on.</summary>
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    /// <summary>Keeps the loaded plug-ins, their component types and category settings.</summary>
    public class GH_ComponentServer
    {
        /// <summary>Icons by category.</summary>
        public Dictionary<string, Bitmap> CategoryIcons { get; } = new Dictionary<string, Bitmap>();

        /// <summary>Short names by category.</summary>
        public Dictionary<string, string> CategoryShortNames { get; } = new Dictionary<string, string>();

        /// <summary>Symbols by category.</summary>
        public Dictionary<string, char> CategorySymbolNames { get; } = new Dictionary<string, char>();

        /// <summary>Host side: the assembly infos loaded.</summary>
        public List<GH_AssemblyInfo> Libraries { get; } = new List<GH_AssemblyInfo>();

        /// <summary>Host side: the component types of the loaded assemblies.</summary>
        public List<Type> ComponentTypes { get; } = new List<Type>();

        /// <summary>Sets a category's icon.</summary>
        public void AddCategoryIcon(string category, Bitmap icon)
        {
            CategoryIcons[category] = icon;
        }

        /// <summary>Sets a category's short name.</summary>
        public void AddCategoryShortName(string category, string shortName)
        {
            CategoryShortNames[category] = shortName;
        }

        /// <summary>Sets a category's symbol.</summary>
        public void AddCategorySymbolName(string category, char symbol)
        {
            CategorySymbolNames[category] = symbol;
        }

        /// <summary>Host side: runs the assembly's priority loads, then records its info and component types; null when a priority load aborts.</summary>
        public GH_AssemblyInfo LoadAssembly(Assembly assembly)
        {
            var types = assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract).ToList();
            foreach (var type in types.Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t)))
            {
                if (((GH_AssemblyPriority)Activator.CreateInstance(type)).PriorityLoad() == GH_LoadingInstruction.Abort)
                    return null;
            }
            var infoType = types.FirstOrDefault(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t));
            var info = infoType == null ? null : (GH_AssemblyInfo)Activator.CreateInstance(infoType);
            if (info != null)
                Libraries.Add(info);
            ComponentTypes.AddRange(types.Where(t => typeof(GH_Component).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null));
            return info;
        }

        /// <summary>Host side: creates a component (its parameters are registered) and its attributes, as the canvas does.</summary>
        public GH_Component CreateComponent(Type type)
        {
            var component = (GH_Component)Activator.CreateInstance(type);
            component.CreateAttributes();
            return component;
        }
    }
}
