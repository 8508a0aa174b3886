/*
 * Describes this plugin assembly to Grasshopper, with its name, description, fixed Id and author
 * details; Icon returns null, so no assembly icon is supplied.
 */
using System;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;

namespace Zaldetec.HB.GH
{
    public class PollinationHBGHInfo : GH_AssemblyInfo
    {
        public override string Name => "PollinationHBGH";
        public override Bitmap Icon => null;
        public override string Description => "Pollination Honeybee GH plugin for connecting geometries from Pollination's Rhino plugin";

        public override Guid Id => new Guid("bb568a22-737a-4820-b56e-863b01fc0918");

        public override string AuthorName => "Example Studio";

        public override string AuthorContact => "info@studio.example";
    }
}
