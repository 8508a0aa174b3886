/*
 * Switches the object renderer to color faces by face type. Before that, it clears the global
 * renderer's mesh cache and, when the mode is being newly chosen, offers the render filter dialog.
 * The steps match those of the other coloring commands: check the license, compute turnOn, prompt,
 * call RenderBy, adjust the selection, redraw and report turnOn on the command line.
 */
using System;
using System.Linq;
using Core;
using Core.Objects;
using Core.Render;
using Zaldetec.RH.UI;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_ColorByFaceType : Command
    {
        public PO_ColorByFaceType()
        {
            _instance = this;
        }

        static PO_ColorByFaceType _instance;
        public static PO_ColorByFaceType Instance
        {
            get { return _instance; }
        }


        public override string EnglishName => "PO_ColorByFaceType";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!Utility.CheckIfLicensed(out var m))
            {
                RhinoApp.WriteLine(m);
                return Result.Failure;
            }

            try
            {
                GlobalRenderer.ClearMeshCache();

                // The filter prompt only runs when ObjectRenderer.RenderType differs from
                // ByFaceType; when it already matches, RenderBy receives false.
                var turnOn = ObjectRenderer.RenderType != RenderMode.ByFaceType;
                if (turnOn) RendererFilter();

                ObjectRenderer.RenderBy(RenderMode.ByFaceType, turnOn);


                var selected = doc.Objects.OfType<HoneybeeBrepObject>();
                // Touches the selection of the first Honeybee Brep object without syncing
                // highlight; the document's other objects are not selected here.
                selected?.FirstOrDefault()?.Select(true, false);

                // The selection is cleared again afterwards, so the only lasting effects are the
                // render mode and the redraw.
                doc.Objects.UnselectAll();
                doc.Views.Redraw();

                // Prints the turnOn flag, e.g. "ColorByFaceType: False" when the mode was already
                // active.
                RhinoApp.WriteLine($"ColorByFaceType: {turnOn}");
                return Result.Success;
            }
            catch (Exception ex)
            {
                ex.ShowMessage();
                return Result.Failure;
            }
        }

        private void RendererFilter()
        {
            // ObjectRenderer.ShowSettingDialog gates the whole prompt.
            if (!ObjectRenderer.ShowSettingDialog) return;

            using (var go = new GetObject())
            {
                go.SetCommandPrompt("Display settings for renderer filters");

                // Defaults to "No", so pressing Enter without changing the option skips the
                // dialog.
                var getFilterOption = new OptionToggle(false, "No", "Yes");

                go.AddOptionToggle("ShowSettings", ref getFilterOption);

                go.Get();
                // A cancel or escape stops here, before the toggle value is read.
                if (go.CommandResult() != Result.Success) return;
                var showSettingDialog = getFilterOption.CurrentValue;

                if (showSettingDialog)
                {
                    var dialog = new Dialog_RenderFilter(RenderMode.ByFaceType);
                    dialog.ShowModal(RhinoEtoApp.MainWindow);
                }
            }
        }
    }
}
