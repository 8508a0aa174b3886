// Stand-in for Grasshopper (the visual-programming host): component attributes (canvas layout, drawing and mouse
// handling). Nothing is drawn here. Plain replacement, see README.
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel.Attributes
{
    /// <summary>Canvas attributes of a component.</summary>
    public class GH_ComponentAttributes : IGH_Attributes
    {
        /// <summary>Inner box of the layout (between the parameter columns).</summary>
        protected RectangleF m_innerBounds;

        /// <summary>Creates attributes for a component.</summary>
        public GH_ComponentAttributes(GH_Component owner)
        {
            Owner = owner;
        }

        /// <summary>The component.</summary>
        public GH_Component Owner { get; }

        /// <inheritdoc/>
        public PointF Pivot { get; set; }

        /// <inheritdoc/>
        public RectangleF Bounds { get; set; }

        /// <inheritdoc/>
        public bool Selected { get; set; }

        /// <inheritdoc/>
        public IGH_Attributes GetTopLevel => this;

        /// <inheritdoc/>
        public IGH_DocumentObject DocObject => Owner;

        /// <summary>Where input wires end (middle of the left edge).</summary>
        public PointF InputGrip => new PointF(Bounds.Left, Bounds.Top + Bounds.Height / 2);

        /// <summary>Where output wires start (middle of the right edge).</summary>
        public PointF OutputGrip => new PointF(Bounds.Right, Bounds.Top + Bounds.Height / 2);

        /// <summary>True when a display mode draws icons.</summary>
        protected bool IsIconMode(GH_IconDisplayMode mode) => mode == GH_IconDisplayMode.icon;

        /// <summary>Lays the component out: a 100-wide box around the pivot, 20 high per parameter row.</summary>
        protected virtual void Layout()
        {
            var rows = Math.Max(1, Math.Max(Owner.Params.Input.Count, Owner.Params.Output.Count));
            Bounds = new RectangleF(Pivot.X - 50, Pivot.Y - 10 * rows, 100, 20 * rows);
            m_innerBounds = Bounds;
        }

        /// <summary>Draws a canvas channel (nothing is drawn here).</summary>
        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
        }

        /// <summary>Fills the tooltip with the component's name and description.</summary>
        public virtual void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            e.Title = Owner.Name;
            e.Text = Owner.Description;
            e.Description = Owner.Description;
        }

        /// <summary>Handles a mouse press; ignored by default.</summary>
        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;

        /// <summary>Handles a double click; ignored by default.</summary>
        public virtual GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;

        /// <summary>Places the input parameters along the left of a box.</summary>
        protected static void LayoutInputParams(GH_Component owner, RectangleF componentBox) =>
            LayoutParams(owner.Params.Input, componentBox.Left - 20, componentBox);

        /// <summary>Places the output parameters along the right of a box.</summary>
        protected static void LayoutOutputParams(GH_Component owner, RectangleF componentBox) =>
            LayoutParams(owner.Params.Output, componentBox.Right, componentBox);

        private static void LayoutParams(List<IGH_Param> list, float left, RectangleF box)
        {
            var height = list.Count == 0 ? 0 : box.Height / list.Count;
            for (var i = 0; i < list.Count; i++)
            {
                var attributes = (list[i] as GH_DocumentObject)?.Attributes;
                if (attributes != null)
                    attributes.Bounds = new RectangleF(left, box.Top + i * height, 20, height);
            }
        }
    }
}
