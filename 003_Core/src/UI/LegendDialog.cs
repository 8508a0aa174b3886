using Honeybee.UI;
using Eto.Drawing;
using Eto.Forms;
using System;
using System.Windows.Input;

namespace Core.UI
{
    /// <summary>
    /// This modal dialog returns the chosen legend range as a LegendParameter.
    /// </summary>
    public class LegendDialog : Dialog<LegendParameter>
    {
        private NumericStepper minNum;
        private NumericStepper maxNum;

        public LegendDialog()
        {
            Title = "Analytical Mesh Settings";
            Width = 400;
            Padding = new Padding(5);

            // create controls for the dialog
            minNum = new NumericStepper { Value = 0 };
            // The default legend range is 0 to 100.
            maxNum = new NumericStepper { Value = 100 };

            // define buttons
            var okButton = new Button { Text = "OK" };
            okButton.Command = OKCommand;

            AbortButton = new Button { Text = "Cancel" };
            // Closing without a result leaves the dialog result at its default, which callers
            // treat as cancel.
            AbortButton.Click += (s, e) => Close();

            var layout = new DynamicLayout();
            layout.DefaultSpacing = new Size(5, 5);
            layout.DefaultPadding = new Padding(5);


            layout.AddSeparateRow("Min:", minNum);
            layout.AddSeparateRow("Max:", maxNum);
            layout.AddSeparateRow(null, okButton, AbortButton, null);
            layout.AddRow(null);
            // set the content
            Content = layout;
        }

        /// <summary>
        /// Each access builds a new command, so it is assigned to the button only once.
        /// </summary>
        public ICommand OKCommand => new RelayCommand(() =>
        {
            // Min and max are passed exactly as entered.
            var legendPar = new LegendParameter(minNum.Value, maxNum.Value);
            Close(legendPar);
        });


        private void bt(object s, EventArgs e)
        {
            this.Close();
        }
    }
}
