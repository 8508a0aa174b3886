/*
 * Hosts an UploadPanel for the given file path inside a resizable dialog; the panel does the
 * upload work and the dialog only frames it.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Zaldetec.UI.View;

namespace Zaldetec.UI
{
    public class Dialog_Upload : Dialog
    {
        #region Constructors

        public Dialog_Upload(string filePath)
        {
            // Construction errors are shown by message only and not rethrown, so the dialog can
            // still open empty.
            try
            {
                // --------------------------------------------------------------------------
                // Set the title, the icon, and other basic Eto.Form properties
                // --------------------------------------------------------------------------
                Title = Utility.CheckDialogTitle("Upload a model to Pollination");
                Padding = new Eto.Drawing.Padding(5);
                var layout = new DynamicLayout();
                WindowStyle = Eto.Forms.WindowStyle.Default;
                Resizable = true;


                // create the main layout
                var mainLayout = new UploadPanel(filePath);

                layout.AddSeparateRow(mainLayout);
                // The empty row takes spare height so the panel stays at the top when the dialog
                // is resized.
                layout.AddRow(null); // spacer

                this.Content = layout;
            }
            catch(Exception ex)
            {
                Eto.Forms.MessageBox.Show(ex.Message, "Pollination", MessageBoxType.Information);
            }
        }

        #endregion
    }
}
