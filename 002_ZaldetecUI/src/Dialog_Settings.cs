/*
 * Edits the output folder, Ladybug Tools folder and worker count of a RunnerViewModel passed in by
 * the caller. Every control is bound straight to that shared view model, so there is no separate
 * save step and OK only closes the dialog.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Zaldetec.UI.ViewModel;

namespace Zaldetec.UI
{
    public class Dialog_Settings : Dialog
    {
        #region Constructors

        public Dialog_Settings(RunnerViewModel viewModel)
        {
            var vm = viewModel;
            Padding = new Padding(5);
            var layout = new DynamicLayout();
            layout.Spacing = new Size(8, 8);
            layout.Padding = new Padding(15);
            Title = "Settings";
            WindowStyle = Eto.Forms.WindowStyle.Default;
            Width = 500;


            // Create short text box
            var runFolder = new TextBox().Bind(m => m.Text, vm, m => m.RunFolder);
            // Disabled so the path can change only through the folder button's command.
            runFolder.Enabled = false;

            Button runFolderBtn = new Button { Text = "..." };
            runFolderBtn.Command = vm.GetProjectFolderCommand;

            layout.AddSeparateRow("Output Folder:", null, runFolderBtn);
            layout.AddSeparateRow(runFolder);

            Button lbtFolderBtn = new Button { Text = "..." };
            lbtFolderBtn.Command = vm.GetLBTFolderCommand;

            TextBox lbtFolder = new TextBox().Bind(m => m.Text, vm, m => m.LBTFolder);
            // Like the output folder, only the button's command changes this path.
            lbtFolder.Enabled = false;

            layout.AddSeparateRow("Ladybug Tools Folder:", null, lbtFolderBtn);
            layout.AddSeparateRow(lbtFolder);


            // Create a NumericStepper to change the worker number
            var workerNumber = new NumericStepper
            {
                MinValue = 1,
                DecimalPlaces = 0
            }.Bind(m => m.Value, vm, m => m.WorkerNumber );

            // The stepper allows whole numbers from 1 up, with no maximum set here, and writes
            // them to WorkerNumber.
            layout.AddSeparateRow( "CPU Number:", null);
            layout.AddSeparateRow(workerNumber);

            var okBtn = new Button { Text = "OK" };
            // Making OK the abort button means pressing Escape also closes the dialog through the
            // same handler.
            AbortButton = okBtn;
            AbortButton.Click += (object sender, EventArgs e) =>
              {
                  Close();
              };

            layout.AddSeparateRow(null, AbortButton, null);
            layout.AddRow(null);
            Content = layout;
        }

        private void ok(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}
