// Stand-in for RhinoCommon (the CAD host's API): the host's Python engine, which cannot run Python here (variables
// are kept, scripts refuse to run), and host utilities. Plain replacement, see README.
using System;
using System.Collections.Generic;

namespace Rhino.Runtime
{
    /// <summary>The host's Python engine: it keeps variables but cannot run scripts in this stand-in.</summary>
    public class PythonScript
    {
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>();

        private PythonScript()
        {
        }

        /// <summary>Creates an engine.</summary>
        public static PythonScript Create() => new PythonScript();

        /// <summary>Sets a script variable.</summary>
        public void SetVariable(string name, object value) => _variables[name] = value;

        /// <summary>Reads a script variable: what was set, else null.</summary>
        public object GetVariable(string name) => name != null && _variables.TryGetValue(name, out var value) ? value : null;

        /// <summary>Always throws: the host's Python engine is not available in this stand-in.</summary>
        public bool ExecuteScript(string script) =>
            throw new NotSupportedException("The host's Python engine is not available in this stand-in of the CAD host.");
    }

    /// <summary>Host utilities.</summary>
    public static class HostUtils
    {
        /// <summary>Turns the host's OLE alerts on or off (there are none here).</summary>
        public static void DisplayOleAlerts(bool display)
        {
        }
    }
}
