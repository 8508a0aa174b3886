/*
 * Custom canvas attributes draw a component as a compact parameter-style capsule. In icon mode it
 * is a 50x24 icon box; otherwise it is a text box 20 high, sized to the nickname. Layout sizes the
 * capsule and then, when the owner is a PO_BaseComponent with state tags, lays those tags out
 * horizontally within the box and grows the bounds to include them. Render reuses the stored tag
 * list and text bounds, so it depends on Layout having run first. Tooltips take the description of
 * the first output, replaced by the first input's when that input holds data.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;

using System;
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;

namespace Zaldetec.HB.GH
{
    public class ParamLikeComponent_Attributes : GH_ComponentAttributes
    {
        public ParamLikeComponent_Attributes(GH_Component component) : base(component) { }

        private Rectangle _textBounds;
        private GH_StateTagList _stageTags;

        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            base.SetupTooltip(canvasPoint, e);

            var com = this.Owner;

            // Assumes the owner has at least one input and one output parameter. Indexing throws
            // otherwise.
            IGH_Param param_input = com.Params.Input[0];
            IGH_Param param_output = com.Params.Output[0];

            //add description with code that stands for programming with grasshopper.
            e.Description = param_output.InstanceDescription;

            // override description if we haave data in the component
            if (param_input.VolatileDataCount > 0) e.Description = param_input.InstanceDescription;
        }

        protected override void Layout()
        {
            base.Layout();

            PointF pivot = Pivot;
            RectangleF innerBounds;

            if (IsIconMode(this.Owner.IconDisplayMode))
            {
                this.Bounds = new RectangleF(pivot.X - 25f, pivot.Y - 12f, 50f, 24f);
            }
            else
            {
                // Text width plus 10 of padding, with a floor of 50. A nickname measuring 80 gives
                // a width of 90, so Bounds spans pivot.X - 45 to pivot.X + 45.
                float width = Math.Max(GH_FontServer.MeasureString(this.Owner.NickName, GH_FontServer.StandardAdjusted).Width + 10, 50);
                this.Bounds = new RectangleF(pivot.X - width / 2, pivot.Y - 10f, width, 20f);
                _textBounds = GH_Convert.ToRectangle(Bounds);
                this.m_innerBounds = (RectangleF)_textBounds;
                // Shrinking by 12 on each side leaves the 90-wide example with a 66-wide inner
                // area, which the parameters are laid out against.
                this.m_innerBounds.Inflate(-12f, 0.0f);
            }

            // Captured before the tag union below, so the parameters are placed against the
            // capsule body rather than the widened bounds.
            innerBounds = this.m_innerBounds;

            // this is the part I add to show the state tags or component errors
            // There might be a lot of other way more elegant and cosher way to do it.
            _stageTags = (this.Owner as PO_BaseComponent)?.StateTags;
            RectangleF lastTagBox = RectangleF.Empty;
            if (_stageTags != null && _stageTags.Count > 0)
            {
                _stageTags.Layout(GH_Convert.ToRectangle(Bounds), GH_StateTagLayoutDirection.Horizontal);
                lastTagBox = _stageTags.BoundingBox;
            }
            if (!lastTagBox.IsEmpty)
            {
                // The tag box is widened by 3 on each side before the union, which leaves a margin
                // between the tags and the capsule edge.
                lastTagBox.Inflate(3f, 0.0f);
                this.Bounds = RectangleF.Union(this.Bounds, lastTagBox);
            }

            LayoutInputParams(Owner, innerBounds);
            LayoutOutputParams(Owner, innerBounds);

        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {

            if (channel == GH_CanvasChannel.Objects)
            {
                GH_Capsule capsule = (GH_Capsule)null;
                bool flag = true;
                // Owners that are not preview objects are drawn as hidden. Preview owners pass
                // their own Hidden state.
                if (this.Owner is IGH_PreviewObject owner)
                    flag = owner.Hidden;

                bool flag1 = this.Owner.Locked;
                if (IsIconMode(this.Owner.IconDisplayMode))
                {
                    capsule = GH_Capsule.CreateCapsule(this.Bounds, GH_CapsuleRenderEngine.GetImpliedPalette((IGH_ActiveObject)this.Owner));
                    // When tags are present, the icon's area starts at the right edge of the tag
                    // box, so the icon is drawn beside the tags instead of under them.
                    Rectangle rectangle = capsule.Box_Content;
                    // zaldetec: mod the rendering when we have stage tags to show
                    if (_stageTags != null && _stageTags.Count > 0)
                        rectangle = Rectangle.FromLTRB(_stageTags.BoundingBox.Right, rectangle.Y, rectangle.Right, rectangle.Bottom);

                    capsule.AddInputGrip(InputGrip);
                    capsule.AddOutputGrip(OutputGrip);
                    capsule.Render(graphics, Selected, flag1, flag);
                    Bitmap bitmap = flag1 ? this.Owner.Icon_24x24_Locked : this.Owner.Icon_24x24;
                    RectangleF bounds = (RectangleF)rectangle;
                    capsule.RenderEngine.RenderIcon(graphics, (Image)bitmap, bounds, 0, 1);
                    if (this.Owner.Obsolete && CentralSettings.CanvasObsoleteTags) GH_GraphicsUtil.RenderObjectOverlay(graphics, (IGH_DocumentObject)this.Owner, bounds);
                }
                else
                {
                    capsule = GH_Capsule.CreateTextCapsule(this.Bounds, (RectangleF)_textBounds, GH_CapsuleRenderEngine.GetImpliedPalette((IGH_ActiveObject)this.Owner), this.Owner.NickName);
                    capsule.AddInputGrip(InputGrip);
                    capsule.AddOutputGrip(OutputGrip);
                    capsule.Render(graphics, Selected, flag1, flag);
                }
                // The tags are drawn after the capsule is rendered, so they sit on top of it.
                capsule?.Dispose();
                // render state tags
                _stageTags?.RenderStateTags(graphics);
            }
            else
            {
                // Wires and all other channels use the default component rendering.
                base.Render(canvas, graphics, channel);
            }

        }
    }
}
