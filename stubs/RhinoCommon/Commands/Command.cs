// Stand-in for RhinoCommon (the CAD host's API): commands – the base class a plug-in derives from, the registry
// scripts run commands from, the host commands the plug-in runs (Undo, Redo, Show, Delete, SelAll, Zoom), command
// events and custom undo event data. Plain replacement, see README.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Input.Custom;
using Rhino.PlugIns;

namespace Rhino.Commands
{
    /// <summary>Result of running a command.</summary>
    public enum Result
    {
        /// <summary>The command worked.</summary>
        Success = 0,
        /// <summary>The user cancelled.</summary>
        Cancel = 1,
        /// <summary>Nothing was done.</summary>
        Nothing = 2,
        /// <summary>The command failed.</summary>
        Failure = 3,
        /// <summary>No such command.</summary>
        UnknownCommand = 4,
    }

    /// <summary>How a command is run.</summary>
    public enum RunMode
    {
        /// <summary>From the command line or a button, with dialogs.</summary>
        Interactive = 0,
        /// <summary>From a script, without dialogs.</summary>
        Scripted = 1,
    }

    /// <summary>A command. Creating one registers it under its English name.</summary>
    public abstract class Command
    {
        private static readonly Dictionary<string, Command> s_registry = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);
        private PersistentSettings _settings;

        static Command()
        {
            new HostCommand("Undo", doc => doc.Undo(), false);
            new HostCommand("Redo", doc => doc.Redo(), false);
            new HostCommand("Show", doc => doc.Objects.ShowAll() > 0);
            new HostCommand("Delete", doc => doc.Objects.Delete(doc.Objects.GetSelectedObjects(false, false).Select(o => o.Id), false) > 0);
            new HostCommand("SelAll", doc => doc.Objects.Select(doc.Objects.Select(o => o.Id), true) > 0);
            new HostCommand("Zoom", doc => doc.Views.ActiveView.ActiveViewport.ZoomBoundingBox(doc.Objects.ZoomBox(
                CommandLine.IsWord(CommandLine.Next("Zoom ( All Selected )"), "Selected"))));
        }

        /// <summary>Creates the command and registers it.</summary>
        protected Command()
        {
            var name = EnglishName;
            if (name != null)
            {
                s_registry[name] = this;
            }
        }

        /// <summary>Raised before a command runs.</summary>
        public static event EventHandler<CommandEventArgs> BeginCommand;

        /// <summary>Raised after a command ran.</summary>
        public static event EventHandler<CommandEventArgs> EndCommand;

        /// <summary>Host side: the registered commands, by English name.</summary>
        public static IReadOnlyDictionary<string, Command> Registered => s_registry;

        /// <summary>The command name on the command line.</summary>
        public abstract string EnglishName { get; }

        /// <summary>Settings of the command, kept for the session.</summary>
        public PersistentSettings Settings => _settings ?? (_settings = new PersistentSettings());

        // The plug-in the command belongs to, found by its assembly.
        internal PlugIn PlugIn => PlugIn.Loaded.FirstOrDefault(p => p.GetType().Assembly == GetType().Assembly);

        /// <summary>Runs the command.</summary>
        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal static Command Find(string englishName) =>
            englishName != null && s_registry.TryGetValue(englishName, out var command) ? command : null;

        internal Result Run(RhinoDoc doc, RunMode mode)
        {
            BeginCommand?.Invoke(this, new CommandEventArgs(this, doc, Result.Nothing));
            var record = this is HostCommand host && !host.RecordsUndo ? 0 : doc.BeginUndoRecord(EnglishName);
            Result result;
            try
            {
                result = RunCommand(doc, mode);
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"{EnglishName} failed: {ex.Message}");
                result = Result.Failure;
            }
            finally
            {
                if (record != 0)
                {
                    doc.EndUndoRecord(record);
                }
            }
            EndCommand?.Invoke(this, new CommandEventArgs(this, doc, result));
            return result;
        }

        private sealed class HostCommand : Command
        {
            private readonly string _name;
            private readonly Func<RhinoDoc, bool> _action;

            public HostCommand(string name, Func<RhinoDoc, bool> action, bool recordsUndo = true) : base()
            {
                _name = name;
                _action = action;
                RecordsUndo = recordsUndo;
                s_registry[name] = this;
            }

            public override string EnglishName => _name;

            // False for Undo and Redo, which replay records instead of making one.
            public bool RecordsUndo { get; }

            protected override Result RunCommand(RhinoDoc doc, RunMode mode) => _action(doc) ? Result.Success : Result.Nothing;
        }
    }

    /// <summary>Event data of a command starting or ending.</summary>
    public class CommandEventArgs : EventArgs
    {
        internal CommandEventArgs(Command command, RhinoDoc doc, Result result)
        {
            CommandEnglishName = command.EnglishName;
            CommandPluginName = command.PlugIn?.Name ?? string.Empty;
            Document = doc;
            CommandResult = result;
        }

        /// <summary>English name of the command.</summary>
        public string CommandEnglishName { get; }

        /// <summary>Name of the plug-in of the command.</summary>
        public string CommandPluginName { get; }

        /// <summary>The document the command runs on.</summary>
        public RhinoDoc Document { get; }

        /// <summary>Result of the command (Nothing while it starts).</summary>
        public Result CommandResult { get; }
    }

    /// <summary>Event data passed to a custom undo handler.</summary>
    public class CustomUndoEventArgs : EventArgs
    {
        internal CustomUndoEventArgs(RhinoDoc doc, object tag, bool createdByRedo)
        {
            Document = doc;
            Tag = tag;
            CreatedByRedo = createdByRedo;
        }

        /// <summary>The document.</summary>
        public RhinoDoc Document { get; }

        /// <summary>Tag given with the event.</summary>
        public object Tag { get; }

        /// <summary>True when the handler runs for a redo, false for an undo.</summary>
        public bool CreatedByRedo { get; }
    }
}
