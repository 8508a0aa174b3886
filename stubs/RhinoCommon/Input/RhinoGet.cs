// Stand-in for RhinoCommon (the CAD host's API): the one-call getters of RhinoGet, answered from the running script.
// Plain replacement, see README.
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Rhino.Input
{
    /// <summary>One-call getters.</summary>
    public static class RhinoGet
    {
        /// <summary>Gets one or more objects of the given kinds.</summary>
        public static Result GetMultipleObjects(string prompt, bool acceptNothing, ObjectType filter, out ObjRef[] rhObjects)
        {
            using (var go = new GetObject())
            {
                go.SetCommandPrompt(prompt);
                go.AcceptNothing(acceptNothing);
                go.GeometryFilter = filter;
                go.GetMultiple(1, 0);
                rhObjects = go.CommandResult() == Result.Success ? go.Objects() : null;
                return go.CommandResult();
            }
        }

        /// <summary>Gets a yes/no value; the answer is the on or off name.</summary>
        public static Result GetBool(string prompt, bool acceptNothing, string offPrompt, string onPrompt, ref bool boolValue)
        {
            using (var go = new GetOption())
            {
                go.SetCommandPrompt(prompt);
                go.AcceptNothing(acceptNothing);
                go.AddOption(offPrompt);
                go.AddOption(onPrompt);
                var result = go.Get();
                if (result == GetResult.Option)
                {
                    boolValue = go.OptionIndex() == 2;
                    return Result.Success;
                }
                return go.CommandResult();
            }
        }

        /// <summary>Gets a point.</summary>
        public static Result GetPoint(string prompt, bool acceptNothing, out Point3d point)
        {
            using (var gp = new GetPoint())
            {
                gp.SetCommandPrompt(prompt);
                gp.AcceptNothing(acceptNothing);
                var result = gp.Get();
                point = result == GetResult.Point ? gp.Point() : Point3d.Unset;
                return result == GetResult.Point ? Result.Success : gp.CommandResult();
            }
        }

        /// <summary>Gets a line from two points.</summary>
        public static Result GetLine(out Line line)
        {
            line = Line.Unset;
            var rc = GetPoint("Start of line", false, out var start);
            if (rc != Result.Success)
            {
                return rc;
            }
            rc = GetPoint("End of line", false, out var end);
            if (rc == Result.Success)
            {
                line = new Line(start, end);
            }
            return rc;
        }

        /// <summary>Gets a rectangle from two opposite corners (parallel to world XY at the first corner's height).</summary>
        public static Result GetRectangle(string prompt, out Point3d[] corners)
        {
            corners = null;
            var rc = GetPoint(prompt + ": first corner", false, out var a);
            if (rc != Result.Success)
            {
                return rc;
            }
            rc = GetPoint("Other corner", false, out var b);
            if (rc == Result.Success)
            {
                corners = new[] { a, new Point3d(b.X, a.Y, a.Z), new Point3d(b.X, b.Y, a.Z), new Point3d(a.X, b.Y, a.Z) };
            }
            return rc;
        }
    }
}
