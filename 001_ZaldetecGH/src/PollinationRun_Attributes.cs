/*
 * Canvas attributes for the run setup component. Double clicks are forwarded through
 * DoubleClickAttributes. When built with a button, a 22-unit strip is added under the component
 * that shows ButtonText and fires ButtonClicked on a left click. Render also draws the owning
 * SetupRuns component's project owner and name in a label above the component via
 * AttributeHelper.DrawProjName.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zaldetec.GH
{
    public class PollinationRun_Attributes : DoubleClickAttributes
    {
        /// <summary>
        /// Stays the default empty rectangle when built without a button, so tooltip and click
        /// checks never match.
        /// </summary>
        private Rectangle ButtonBounds { get; set; }

        public string ButtonText = String.Empty;

        public Action ButtonClicked;

        private bool _withButton;

        public PollinationRun_Attributes(GH_Component component, bool withButton) : base(component)
        {
            _withButton = withButton;
        }

        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            var p = GH_Convert.ToPoint(canvasPoint);
            if (ButtonBounds.Contains(p))
            {
                e.Title = Owner.Name;
                e.Text = "Click to get a Pollination recipe.";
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
            // Runs after base.Layout: the bounds grow by 22 units and the bottom strip, inset 2
            // units, becomes the button.
            componentBounds.Height += 22;
            Bounds = componentBounds;

            var buttonBounds = componentBounds;
            buttonBounds.Y = buttonBounds.Bottom - 22;
            buttonBounds.Height = 22;
            buttonBounds.Width = buttonBounds.Width;
            buttonBounds.Inflate(-2, -2);
            ButtonBounds = buttonBounds;


        }
        /// <summary>
        /// Capsule render method.
        /// </summary>
        protected override void Render(GH_Canvas canvas, System.Drawing.Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);

            if (channel == GH_CanvasChannel.Objects)
            {
                if (_withButton)
                {
                    var capsule =
                            GH_Capsule.CreateTextCapsule
                            (ButtonBounds, ButtonBounds, GH_Palette.Black, ButtonText, 2, 0);
                    capsule.Render(graphics, Selected, Owner.Locked, false);
                    capsule.Dispose();
                }
                // ZoomFadeMedium is also the alpha DrawProjName uses for the label; below 5 the
                // label would be nearly invisible, so drawing is skipped.
                if (GH_Canvas.ZoomFadeMedium < 5)
                {
                    return;
                }

                // Project owner and name come from the owning SetupRuns; DrawProjName draws
                // nothing when the name is empty.
                SetupRuns runObj = Owner as SetupRuns;

                var bounds = Bounds;
                AttributeHelper.DrawProjName(graphics, bounds, runObj.ProjectOwner, runObj.ProjectName); 
            }
        }

        /// <summary>
        /// A left click on the button of an unlocked component returns Handled and stops here;
        /// anything else goes to the base handler.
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
                        ButtonClicked?.Invoke();

                        return GH_ObjectResponse.Handled;
                    }
                }
            }
            return base.RespondToMouseDown(sender, e);
        }
    }
}
