using Grasshopper;
using Rhino;
using Rhino.Geometry;
using Rhino.PlugIns;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Zaldetec.Example
{
    /// <summary>
    /// The example host. It does the host program's part in loading the plug-ins and no more:
    ///   rhino [geometry file] &lt; script   loads the Rhino plug-in as Rhino does, puts the geometry into the document
    ///                                     (lines "box x0,y0,z0 x1,y1,z1"), opens the plug-in's panel, then runs each
    ///                                     line of standard input on the command line;
    ///   gh [component [input=value ...]]  loads the Grasshopper plug-ins, lists their components, and solves the
    ///                                     named one with the inputs given (by name or index), printing its outputs and messages.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Eto.StandIn.HeadlessPlatform.EnsureInitialized();
            var mode = args.FirstOrDefault();
            if (mode == "rhino")
                return RunRhino(args.Skip(1).FirstOrDefault(), Console.In);
            if (mode == "gh")
                return RunGrasshopper(args.Skip(1).ToArray());
            Console.WriteLine("usage: Zaldetec.Example rhino [geometry file] < script | gh [component [input=value ...]]");
            return 2;
        }

        /// <summary>
        /// Rhino's part: a document, the plug-in loaded with its commands and panel, then the command line.
        /// </summary>
        public static int RunRhino(string geometryFile, TextReader script)
        {
            var doc = RhinoDoc.Create(null);
            Rhino.UI.RhinoEtoApp.MainWindow = new Eto.Forms.Form { Title = "Rhino" };
            if (LoadRhinoPlugIn(out var error) == null)
            {
                Console.WriteLine($"Failed to load the plug-in: {error}");
                return 1;
            }
            if (geometryFile != null)
                AddGeometry(doc, geometryFile);
            RunScript(script);
            RhinoApp.RaiseClosing();
            return 0;
        }

        /// <summary>
        /// Loads the Rhino plug-in as Rhino does (its commands are created, its load runs, the first idle follows) and
        /// opens the panels it registered.
        /// </summary>
        public static PlugIn LoadRhinoPlugIn(out string error)
        {
            if (PlugIn.LoadPlugIn(Assembly.Load("Zaldetec.RH"), out var plugIn, out error) != LoadReturnCode.Success)
                return null;
            foreach (var panel in Rhino.UI.Panels.Registered.Keys)
                Rhino.UI.Panels.OpenPanel(panel);
            return plugIn;
        }

        /// <summary>
        /// Runs each line of the script on the command line.
        /// </summary>
        public static void RunScript(TextReader script)
        {
            string line;
            while ((line = script.ReadLine()) != null)
            {
                if (!string.IsNullOrWhiteSpace(line))
                    RhinoApp.RunScript(line, true);
            }
        }

        public static void AddGeometry(RhinoDoc doc, string file)
        {
            foreach (var line in File.ReadAllLines(file).Where(l => l.StartsWith("box ")))
            {
                var corners = line.Split(' ').Skip(1).Select(ToPoint).ToArray();
                var id = doc.Objects.AddBrep(Brep.CreateFromBox(new BoundingBox(corners[0], corners[1])));
                Console.WriteLine($"Added box {id}");
            }
        }

        private static Point3d ToPoint(string text)
        {
            var xyz = text.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return new Point3d(xyz[0], xyz[1], xyz[2]);
        }

        /// <summary>
        /// Grasshopper's part: the plug-ins loaded through their assembly priority and info, each component created, and
        /// one solved with the inputs given.
        /// </summary>
        public static int RunGrasshopper(string[] args)
        {
            RhinoDoc.Create(null);
            var server = Instances.ComponentServer;
            foreach (var name in new[] { "Zaldetec.HB.GH", "Zaldetec.GH" })
            {
                var info = server.LoadAssembly(Assembly.Load(name));
                Console.WriteLine($"Loaded {info?.Name ?? name}");
            }
            var components = server.ComponentTypes.Select(t => server.CreateComponent(t)).ToList();
            if (args.Length == 0)
            {
                foreach (var c in components)
                    Console.WriteLine($"  {c.Name} ({c.NickName})");
                return 0;
            }

            var component = components.FirstOrDefault(c => c.Name == args[0] || c.NickName == args[0]);
            if (component == null)
            {
                Console.WriteLine($"No component named {args[0]}");
                return 1;
            }
            foreach (var input in args.Skip(1).Select(a => a.Split(new[] { '=' }, 2)))
            {
                if (int.TryParse(input[0], out var index))
                    component.SetInput(index, input[1]);
                else
                    component.SetInput(input[0], input[1]);
            }
            component.Solve();

            foreach (var output in component.Params.Output)
                Console.WriteLine($"{output.Name}: {string.Join(", ", component.GetOutput(output.Name))}");
            if (!string.IsNullOrEmpty(component.Message))
                Console.WriteLine($"Message: {component.Message}");
            foreach (Grasshopper.Kernel.GH_RuntimeMessageLevel level in Enum.GetValues(typeof(Grasshopper.Kernel.GH_RuntimeMessageLevel)))
                foreach (var message in component.RuntimeMessages(level))
                    Console.WriteLine($"{level}: {message}");
            return 0;
        }
    }
}
