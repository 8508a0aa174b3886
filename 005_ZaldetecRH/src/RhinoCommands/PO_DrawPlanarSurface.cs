/*
 * Checks the license, asks the user to draw planar surfaces, and adds each resulting brep to the
 * document as a plain object. A failed or cancelled draw returns its own result without adding
 * anything. Any exception is printed to the command line and reported as a failure.
 */
using System;
using Core;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_DrawPlanarSurface : Command
    {
        public PO_DrawPlanarSurface()
        {
            Instance = this;
        }

        public static PO_DrawPlanarSurface Instance { get; private set; }

        public override string EnglishName => nameof(PO_DrawPlanarSurface);

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {

            if (!Utility.CheckIfLicensed(out var licenseMessage))
            {
                RhinoApp.WriteLine(licenseMessage);
                return Result.Failure;
            }

            var tol = doc.ModelAbsoluteTolerance;

            try
            {
                var rs = CustomDraw.DrawPlanarSurfaces(out var breps);
                if (rs != Result.Success) return rs;

                foreach (var item in breps)
                {
                    // Each brep is added on its own, and no room or face conversion happens here.
                    doc.Objects.AddBrep(item);
                }

                return Result.Success;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine(ex.ToString());
                return Result.Failure;
            }
        }
    }
}
