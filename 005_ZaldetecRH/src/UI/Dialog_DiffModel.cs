/*
 * Shows two Honeybee objects side by side as indented JSON in two text areas, so their serialized
 * forms can be compared by eye, with one Close button below them.
 */
using Eto.Drawing;
using Eto.Forms;

using HoneybeeSchema;

namespace Zaldetec.RH.UI
{
    public class Dialog_DiffModel : Dialog
    {
        public Dialog_DiffModel(HoneybeeObject oldObj, HoneybeeObject newObj)
        {
            Title = "Compare Objects";
            WindowStyle = WindowStyle.Default;
            this.Width = 800;
            Icon = Honeybee.UI.DialogHelper.HoneybeeIcon;

            DynamicLayout mainLayout = new DynamicLayout();
            mainLayout.DefaultSpacing = new Size(5, 5);
            mainLayout.DefaultPadding = new Padding(5);

            // The null-conditional call leaves a text area empty when its object is null. Only the
            // left area gets a fixed size, and the row shares its width with the right one.
            TextArea oldJsonText = new TextArea() { Width = 400, Height = 400, Text = oldObj?.ToJson(true) };
            TextArea newJsonText = new TextArea() { Text = newObj?.ToJson(true) };

            Button closeButton = new Button() { Text = "Close" };

            // As the dialog's abort button, Close is also triggered by the Escape key. Its click
            // handler closes the dialog.
            this.AbortButton = closeButton;
            AbortButton.Click += (sender, e) => this.Close();

            mainLayout.AddSeparateRow(oldJsonText, newJsonText);

            mainLayout.Add(this.AbortButton);
            Content = mainLayout;
        }
    }
}
