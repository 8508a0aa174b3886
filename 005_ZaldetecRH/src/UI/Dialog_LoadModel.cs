/*
 * Small modal dialog that asks the user to pick one FileOption value from a radio list; OK returns
 * the choice, and Close ends it without passing a value, so the nullable result lets the caller
 * tell a cancel from a choice.
 */
using System;
using System.IO;
using Honeybee.UI;
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;
using Core;

namespace Zaldetec.RH.UI
{
    public class Dialog_LoadModel : Dialog<FileOption?>
    {
        public Dialog_LoadModel()
        {
            this.Title = "File Options";

            this.WindowStyle = WindowStyle.Default;
            this.Width = 220;
            this.Icon = Honeybee.UI.DialogHelper.HoneybeeIcon;

            DynamicLayout _layout = new DynamicLayout();
            _layout.DefaultSpacing = new Size(5, 5);
            _layout.DefaultPadding = new Padding(5);

            EnumRadioButtonList<FileOption> radList = new EnumRadioButtonList<FileOption>();
            // Shows each enum name with a space inserted before "Model".
            radList.GetText = (c) => c.ToString().Replace("Model", " Model");
            // The first value starts selected, so OK always has a value to return.
            radList.SelectedIndex = 0;
            radList.Orientation = Orientation.Vertical;
            radList.Spacing = new Size(5, 5);
            radList.Padding = new Padding(5);

            Button okButton = new Button
            {
                Text = "OK",
            };
            okButton.Click += (object sender, EventArgs e) =>
            {
                var result = radList.SelectedValue;

                this.Close(result);
            };

            this.AbortButton = new Button
            {
                Text = "Close"
            };
            // Calls Close without a value, unlike OK, which passes the selection.
            this.AbortButton.Click += (object sender, EventArgs e) => this.Close();

            _layout.AddRow(radList);
            _layout.AddSeparateRow(null, okButton, this.AbortButton, null);
            this.Content = _layout;
        }


    }

}
