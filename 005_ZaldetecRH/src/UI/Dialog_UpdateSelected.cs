/*
 * Asks whether to sync geometry, metadata or both when updating selected objects, and returns the
 * two choices as the dialog result.
 */
using Eto.Drawing;
using Eto.Forms;

using Honeybee.UI;

using RH = Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.UI;

using HBO = HoneybeeSchema;

using System;

namespace Zaldetec.RH.UI
{
    /// <summary>
    /// The result is a pair of nullable flags; OK fills both, while Close shuts the dialog without
    /// setting them.
    /// </summary>
    public class Dialog_UpdateSelected : Dialog<(bool? SyncGeometry, bool? SyncMetadata)>
    {
        public Dialog_UpdateSelected()
        {
            Title = "Update Selected";
            WindowStyle = WindowStyle.Default;
            Width = 300;

            Icon = DialogHelper.HoneybeeIcon;

            #region content
            var layout = new DynamicLayout();
            layout.DefaultSpacing = new Size(5, 5);
            layout.DefaultPadding = new Padding(5);

            // checkboxes
            var syncGeo = new CheckBox() { Text = "Sync Geometry", Checked = true };
            var syncMeta = new CheckBox() { Text = "Sync Metadata", Checked = true };

            // buttons
            var ok = new Button { Text = "OK" };
            ok.Click += delegate
            {
                // Unchecked or indeterminate boxes become false, so a result closed through OK
                // never holds null.
                Close((syncGeo.Checked ?? false, syncMeta.Checked ?? false));
            };
            // Making OK the default button lets the Enter key confirm the current choices.
            DefaultButton = ok;

            var close = new Button { Text = "Close" };
            AbortButton = close;
            AbortButton.Click += (sender, e) => Close();

            // add checkboxes
            layout.AddRow(syncGeo);
            layout.AddRow(syncMeta);

            layout.AddSeparateRow(null, DefaultButton, AbortButton, null);
            Content = layout;
            #endregion content
        }

        void onChange(object sender, EventArgs e) => Close();
    }
}
