/*
 * Sets up the plug-in as Grasshopper loads it. It points the PollinationSDK logger at a log file,
 * then gives the "Pollination" tab its icon, short name and symbol.
 */
using Core;
using Grasshopper;
using Grasshopper.Kernel;
using PollinationSDK;

namespace Zaldetec.GH
{
    public class CategoryIcon : GH_AssemblyPriority
    {
        public override GH_LoadingInstruction PriorityLoad()
        {
            // setup logger
            LogHelper.SetupLogger("logs.pollination.GH.txt");
            // The SDK's logger is set to the same log set up on the previous line.
            PollinationSDK.Helper.Logger = LogHelper.Log;

            Instances.ComponentServer.AddCategoryIcon("Pollination", Resource.Pollination);
            Instances.ComponentServer.AddCategoryShortName("Pollination", "PO");
            Instances.ComponentServer.AddCategorySymbolName("Pollination", 'P');
            // Proceed lets Grasshopper go on loading this assembly.
            return GH_LoadingInstruction.Proceed;
        }
    }
}
