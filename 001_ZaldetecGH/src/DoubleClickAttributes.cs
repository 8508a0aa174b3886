using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel;

namespace Zaldetec.GH
{
    /// <summary>
    /// Component attributes that forward double clicks to the component
    /// </summary>
    public class DoubleClickAttributes : GH_ComponentAttributes
    {

        /// <summary>
        /// Construct a new attribute holder for a double-clickable component.
        /// </summary>
        /// <param name="component">Component</param>
        public DoubleClickAttributes(GH_Component component) : base(component) { }

        /// <summary>
        /// Respond to mouse events.
        /// </summary>
        /// <param name="sender">Canvas</param>
        /// <param name="e">Mouse event args</param>
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // The component is notified first, then the base handling still runs, so the default
            // double-click behaviour is kept.
            if (Owner is IDoubleClickableComponent dcc)
                dcc.RespondToMouseDoubleClick();
            return base.RespondToMouseDoubleClick(sender, e);
        }
    }
}
