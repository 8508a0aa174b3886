using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.Reflection;

namespace Zaldetec.GH
{
    /// <summary>
    /// Grasshopper assembly metadata. Id must stay constant so that files saved with this plug-in
    /// still resolve.
    /// </summary>
    public class PollinationGHInfo : GH_AssemblyInfo
    {
        public override string Name => "PollinationGH";

        //Return a 24x24 pixel bitmap to represent this GHA library.
        public override Bitmap Icon => null;

        //Return a short string describing the purpose of this GHA library.
        public override string Description => "";

        public override Guid Id => new Guid("165d6ec6-fae8-4654-a60d-beea38d09a85");

        //Return a string identifying you or your company.
        public override string AuthorName => "";

        //Return a string representing your preferred contact details.
        public override string AuthorContact => "";

        /// <summary>
        /// Read once when the type initializes, from the assembly version attribute.
        /// </summary>
        public static string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }
}
