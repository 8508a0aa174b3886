/*
 * Canvas attributes for the Pollinate component. They draw a cloud or local icon in the top-right
 * corner according to the owner's RunLocal flag. When built with a button, Layout adds a 22-unit
 * strip below the component. Render draws ButtonText there as a black capsule, and a left click
 * inside the strip on an unlocked component invokes RunButtonClicked.
 */
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using System.Drawing;
using System.Windows.Forms;
using System;

namespace Zaldetec.GH
{
    public class Pollinate_Attributess : GH_ComponentAttributes
    {
        /// <summary>
        /// Stays the default empty rectangle when there is no button, so hit tests against it never
        /// match.
        /// </summary>
        private Rectangle ButtonBounds { get; set; }

        public string ButtonText = String.Empty;

        /// <summary>
        /// Invoked on a left click inside the button while the component is unlocked.
        /// </summary>
        public Action RunButtonClicked;

        private bool _withButton;

        public Pollinate_Attributess(GH_Component component, bool withButton) : base(component)
        {
            _withButton = withButton;
        }

        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            var p = GH_Convert.ToPoint(canvasPoint);
            if (ButtonBounds.Contains(p))
            {
                e.Title = Owner.Name;
                e.Text = "Toggle to Run a Pollination job.";
                return;
            }

            base.SetupTooltip(canvasPoint, e);
        }

        protected override void Layout()
        {
            base.Layout();
            if (!_withButton)
                return;

            var componentBounds = GH_Convert.ToRectangle(Bounds);
            // Worked example: bounds at Y 100 with height 60 grow to height 82. The button strip
            // spans Y 160–182 and, after inflating by -2, becomes Y 162 with height 18, inset 2 on
            // each side.
            componentBounds.Height += 22;
            Bounds = componentBounds;

            var buttonBounds = componentBounds;
            buttonBounds.Y = buttonBounds.Bottom - 22;
            buttonBounds.Height = 22;
            buttonBounds.Width = buttonBounds.Width;
            buttonBounds.Inflate(-2, -2);
            ButtonBounds = buttonBounds;
        }
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel == GH_CanvasChannel.Objects)
            {

                // RunLocal is null when Owner is not a Pollinate; null and false both draw the
                // cloud icon.
                bool? RunLocal = (Owner as Pollinate)?.RunLocal;
                RectangleF localRun = Bounds;
                //// adjust the size and location of the icons
                RectangleF iconBounds = new RectangleF(localRun.Right - 15, localRun.Y + 2, 10, 10);
                if (RunLocal != true)
                {
                    graphics.DrawImage(Zaldetec.GH.Resource.Cloud, iconBounds);

                }
                else
                {
                    graphics.DrawImage(Zaldetec.GH.Resource.Local, iconBounds);
                }
                // The run-location icon is drawn even without a button; only the capsule depends
                // on the button.
                if (!_withButton)
                    return;

                var capsule =
                    GH_Capsule.CreateTextCapsule
                    (ButtonBounds, ButtonBounds, GH_Palette.Black, ButtonText, 2, 0);
                capsule.Render(graphics, Selected, Owner.Locked, false);
                capsule.Dispose();
            }
        }
        /// <summary>
        /// Other mouse buttons, locked components and clicks outside the button fall through to the
        /// base handler, so selection and dragging still work.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (!Owner.Locked)
                {
                    var p = GH_Convert.ToPoint(e.CanvasLocation);
                    if (ButtonBounds.Contains(p))
                    {
                        RunButtonClicked?.Invoke();

                        return GH_ObjectResponse.Handled;
                    }
                }
            }
            return base.RespondToMouseDown(sender, e);
        }
    }
}
