/*
 * Switches the object renderer to color faces by their normal direction, with an optional render
 * filter dialog. The command takes the same steps as the other coloring commands: license check,
 * clearing the mesh cache, the filter prompt when the mode is being switched on, RenderBy, a
 * selection touch and a redraw. It finishes by echoing on the command line whether the mode was
 * newly switched on.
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
    public class PO_ColorByFaceNormal : Command
    {
        public PO_ColorByFaceNormal()
        {
            _instance = this;
        }

        static PO_ColorByFaceNormal _instance;
        public static PO_ColorByFaceNormal Instance
        {
            get { return _instance; }
        }


        public override string EnglishName => "PO_ColorByFaceNormal";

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

                // True when the current render type is anything but ByFaceNormal; the same flag is
                // passed to RenderBy and printed as "ColorByFaceNormal: True/False".
                var turnOn = ObjectRenderer.RenderType != RenderMode.ByFaceNormal;
                if (turnOn) RendererFilter();

                ObjectRenderer.RenderBy(RenderMode.ByFaceNormal, turnOn);

                var selected = doc.Objects.OfType<HoneybeeBrepObject>();
                // Select(true, false) selects the object without syncing its highlight;
                // FirstOrDefault yields null on an empty document, so nothing happens then.
                selected?.FirstOrDefault()?.Select(true, false);

                // Every object is unselected right after, leaving an empty selection before the
                // redraw.
                doc.Objects.UnselectAll();
                doc.Views.Redraw();

                RhinoApp.WriteLine($"ColorByFaceNormal: {turnOn}");
                return Result.Success;
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by the filter dialog, is shown to the user
                // and the command fails.
                ex.ShowMessage();
                return Result.Failure;
            }
        }

        private void RendererFilter()
        {
            // Without the ShowSettingDialog setting, the user is never prompted and the existing
            // filter stays as it is.
            if (!ObjectRenderer.ShowSettingDialog)
                return;

            using (var go = new GetObject())
            {
                go.SetCommandPrompt("Display settings for renderer filters");

                var getFilterOption = new OptionToggle(false, "No", "Yes");

                go.AddOptionToggle("ShowSettings", ref getFilterOption);

                go.Get();
                if (go.CommandResult() != Result.Success)
                    return;
                // Read only after a successful Get; a cancelled prompt has already returned above.
                var showSettingDialog = getFilterOption.CurrentValue;

                if (showSettingDialog)
                {
                    // The filter dialog is tied to ByFaceNormal so its settings match the mode
                    // being applied.
                    var dialog = new Dialog_RenderFilter(RenderMode.ByFaceNormal);
                    dialog.ShowModal(RhinoEtoApp.MainWindow);
                }

            }
        }
    }
}
