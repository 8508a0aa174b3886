// Stand-in for RhinoCommon (the CAD host's API): the application – command line output, application events and
// running scripts. Plain replacement, see README.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rhino.Commands;
using Rhino.Input.Custom;

namespace Rhino
{
    /// <summary>The host application: its command line and its events.</summary>
    public static class RhinoApp
    {
        /// <summary>Raised when the application is idle.</summary>
        public static event EventHandler Idle;

        /// <summary>Raised when the application is closing.</summary>
        public static event EventHandler Closing;

        /// <summary>Raised when the user presses Escape.</summary>
        public static event EventHandler EscapeKeyPressed;

        /// <summary>Writes a line to the command line (the console here).</summary>
        public static void WriteLine(string message) => Console.WriteLine(message);

        /// <summary>
        /// Runs a script: the first token names a registered command (leading '_' or '-' dropped; '-' runs it scripted,
        /// else it runs interactively), the next whitespace-separated tokens (double quotes group) answer its prompts in
        /// order, and the tokens it leaves start the next command.
        /// </summary>
        public static bool RunScript(string script, bool echo)
        {
            var tokens = Tokenize(script);
            if (tokens.Count == 0)
            {
                return false;
            }
            if (echo)
            {
                WriteLine(script);
            }
            while (tokens.Count > 0)
            {
                var name = CommandLine.Clean(tokens[0]);
                var command = Command.Find(name);
                if (command == null)
                {
                    WriteLine($"Unknown command: {name}");
                    return false;
                }
                CommandLine.Push(tokens.Skip(1));
                try
                {
                    var mode = tokens[0].TrimStart('_').StartsWith("-") ? RunMode.Scripted : RunMode.Interactive;
                    command.Run(RhinoDoc.ActiveDoc ?? RhinoDoc.Create(null), mode);
                }
                finally
                {
                    tokens = CommandLine.Pop();
                }
            }
            return true;
        }

        /// <summary>Runs a registered command interactively on a document; no one answers its prompts here.</summary>
        public static Result ExecuteCommand(RhinoDoc document, string commandName)
        {
            var command = Command.Find(CommandLine.Clean(commandName));
            if (command == null)
            {
                WriteLine($"Unknown command: {commandName}");
                return Result.UnknownCommand;
            }
            CommandLine.Push(Enumerable.Empty<string>());
            try
            {
                return command.Run(document ?? RhinoDoc.ActiveDoc ?? RhinoDoc.Create(null), RunMode.Interactive);
            }
            finally
            {
                CommandLine.Pop();
            }
        }

        /// <summary>Host side: raises <see cref="Idle"/> once.</summary>
        public static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);

        /// <summary>Host side: raises <see cref="Closing"/>.</summary>
        public static void RaiseClosing() => Closing?.Invoke(null, EventArgs.Empty);

        /// <summary>Host side: raises <see cref="EscapeKeyPressed"/>.</summary>
        public static void RaiseEscapeKeyPressed() => EscapeKeyPressed?.Invoke(null, EventArgs.Empty);

        private static List<string> Tokenize(string script)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            var quoted = false;
            var any = false;
            foreach (var c in script ?? string.Empty)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any)
                    {
                        tokens.Add(current.ToString());
                    }
                    current.Clear();
                    any = false;
                }
                else
                {
                    current.Append(c);
                    any = true;
                }
            }
            if (any)
            {
                tokens.Add(current.ToString());
            }
            return tokens;
        }
    }
}
