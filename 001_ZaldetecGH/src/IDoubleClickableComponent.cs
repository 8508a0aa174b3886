/*
 * Lets a component respond when the user double-clicks it.
 */
using System.Windows.Forms;
using Grasshopper.Kernel;
using GH_IO.Serialization;

namespace Zaldetec.GH
{
    public interface IDoubleClickableComponent
    {
        void RespondToMouseDoubleClick();
    }
}
