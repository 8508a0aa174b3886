/*
 * Runs the license setup in Utility when Grasshopper calls PriorityLoad for this assembly, then
 * returns Proceed so loading continues.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Core;

namespace Zaldetec.HB.GH
{
    public class AssemblyPriority : GH_AssemblyPriority
    {
        public override GH_LoadingInstruction PriorityLoad()
        {
            // setup license
            Utility.SetupLicenseLexActivator();

            return GH_LoadingInstruction.Proceed;
        }
    }
}
