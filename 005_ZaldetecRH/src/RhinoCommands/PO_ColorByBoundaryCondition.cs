/*
 * Switches the object renderer to color faces by boundary condition, offering the render filter
 * dialog when this mode is newly chosen. turnOn records whether the mode differs from the current
 * render type; it gates the filter prompt and is passed to RenderBy. Before each change, the
 * global renderer's mesh cache is cleared. The command then adjusts the selection, redraws the
 * views and echoes the flag on the command line.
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
    public class PO_ColorByBoundaryCondition : Command
    {
        public PO_ColorByBoundaryCondition()
        {
            _instance = this;
        }

        static PO_ColorByBoundaryCondition _instance;
        public static PO_ColorByBoundaryCondition Instance
        {
            get { return _instance; }
        }


        public override string EnglishName => "PO_ColorByBoundaryCondition";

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

                var renderMode = RenderMode.ByFaceBoundaryCondition;
                // turnOn is true only when ObjectRenderer.RenderType is not already
                // ByFaceBoundaryCondition; otherwise false is passed to RenderBy and printed.
                var turnOn = ObjectRenderer.RenderType != renderMode;

                // The filter prompt runs before RenderBy, and only when switching into this mode.
                if (turnOn) RendererFilter();

                ObjectRenderer.RenderBy(renderMode, turnOn);


                var selected = doc.Objects.OfType<HoneybeeBrepObject>();
                // Selects the first Honeybee Brep object, if one exists, without syncing
                // highlight; the ?. checks skip this when the document has none.
                selected?.FirstOrDefault()?.Select(true, false);

                // The whole selection is cleared straight afterwards, so the command always ends
                // with nothing selected.
                doc.Objects.UnselectAll();
                doc.Views.Redraw();

                RhinoApp.WriteLine($"ColorByBoundaryCondition: {turnOn}");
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
            // The prompt is skipped entirely when ObjectRenderer.ShowSettingDialog is false.
            if (!ObjectRenderer.ShowSettingDialog) return;

            using (var go = new GetObject())
            {
                go.SetCommandPrompt("Display settings for renderer filters");

                // The toggle starts at "No"; the dialog opens only if the user switches it to
                // "Yes" and then finishes the prompt, while a cancel returns without it.
                var getFilterOption = new OptionToggle(false, "No", "Yes");

                go.AddOptionToggle("ShowSettings", ref getFilterOption);

                go.Get();
                if (go.CommandResult() != Result.Success) return;
                var showSettingDialog = getFilterOption.CurrentValue;

                if (showSettingDialog)
                {
                    // The dialog is built for the same render mode this command applies.
                    var dialog = new Dialog_RenderFilter(RenderMode.ByFaceBoundaryCondition);
                    dialog.ShowModal(RhinoEtoApp.MainWindow);
                }

            }
        }
    }
}
