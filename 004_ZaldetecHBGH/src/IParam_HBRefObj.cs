/*
 * Operations a reference parameter offers: context-menu builders, clearing sources and data, and
 * expiring its solution.
 */
using System.Windows.Forms;

namespace Zaldetec.HB.GH
{
    public interface IParam_HBRefObj
    {
        void Menu_AppendStageTags(ToolStripDropDown menu);

        void Menu_AppendGetObject(ToolStripDropDown menu);

        void RemoveAllSources();

        void ExpireSolution(bool recompute);

        void ClearParamData();
    }
}
