// Stand-in for RhinoCommon (the CAD host's API): plug-ins – the base class, loading as the host does and writing or
// reading a plug-in's document data. Plain replacement, see README.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rhino.Commands;
using Rhino.FileIO;

namespace Rhino.PlugIns
{
    /// <summary>When a plug-in is loaded.</summary>
    public enum PlugInLoadTime
    {
        /// <summary>When first used.</summary>
        WhenNeeded = 2,
        /// <summary>When the host starts.</summary>
        AtStartup = 1,
    }

    /// <summary>Result of loading a plug-in.</summary>
    public enum LoadReturnCode
    {
        /// <summary>Loaded.</summary>
        Success = 1,
        /// <summary>Not loaded, with an error message.</summary>
        ErrorShowDialog = 0,
    }

    /// <summary>A plug-in of the host.</summary>
    public abstract class PlugIn
    {
        private static readonly List<PlugIn> s_loaded = new List<PlugIn>();

        /// <summary>Host side: the loaded plug-ins.</summary>
        public static IReadOnlyList<PlugIn> Loaded => s_loaded;

        /// <summary>Plug-in name (its assembly name).</summary>
        public string Name => GetType().Assembly.GetName().Name;

        /// <summary>When the plug-in is loaded.</summary>
        public virtual PlugInLoadTime LoadTime => PlugInLoadTime.WhenNeeded;

        /// <summary>
        /// Host side: loads the plug-in of an assembly as the host does – creates its PlugIn class and each of its
        /// Command classes (which register themselves), calls OnLoad, then raises RhinoApp.Idle once. A document is
        /// created first when none is active.
        /// </summary>
        public static LoadReturnCode LoadPlugIn(Assembly assembly, out PlugIn plugIn, out string errorMessage)
        {
            if (RhinoDoc.ActiveDoc == null)
            {
                RhinoDoc.Create(null);
            }
            var types = assembly.GetTypes().Where(t => !t.IsAbstract).ToList();
            var type = types.FirstOrDefault(t => typeof(PlugIn).IsAssignableFrom(t));
            errorMessage = string.Empty;
            plugIn = type == null ? null : (PlugIn)Activator.CreateInstance(type, true);
            if (plugIn == null)
            {
                errorMessage = $"{assembly.GetName().Name} holds no plug-in.";
                return LoadReturnCode.ErrorShowDialog;
            }
            s_loaded.Add(plugIn);
            foreach (var command in types.Where(t => typeof(Command).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
            {
                Activator.CreateInstance(command);
            }
            var rc = plugIn.OnLoad(ref errorMessage);
            RhinoApp.RaiseIdle();
            return rc;
        }

        /// <summary>
        /// Host side: writes the plug-in's data of a document into an archive as the host does on save (only when
        /// ShouldCallWriteDocument agrees); returns true when written.
        /// </summary>
        public bool SaveDocumentData(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options)
        {
            if (!ShouldCallWriteDocument(options))
            {
                return false;
            }
            WriteDocument(doc, archive, options);
            return true;
        }

        /// <summary>Host side: reads the plug-in's data of a document from an archive as the host does on open.</summary>
        public void LoadDocumentData(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options) => ReadDocument(doc, archive, options);

        /// <summary>Called when the plug-in is loaded.</summary>
        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;

        /// <summary>True when the plug-in has document data to write.</summary>
        protected virtual bool ShouldCallWriteDocument(FileWriteOptions options) => false;

        /// <summary>Writes the plug-in's document data.</summary>
        protected virtual void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options)
        {
        }

        /// <summary>Reads the plug-in's document data.</summary>
        protected virtual void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options)
        {
        }
    }
}
