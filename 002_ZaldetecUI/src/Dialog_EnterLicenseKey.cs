/*
 * Asks the user for a license key of six groups of six characters and returns it, upper-cased, as
 * the dialog's string result; Close returns without a key.
 */
using System.Text.RegularExpressions;
using Eto.Drawing;
using Eto.Forms;

namespace Zaldetec.UI
{
    public class Dialog_EnterLicenseKey : Dialog<string>
    {
        #region Constructors

        public Dialog_EnterLicenseKey()
        {
            Title = "Enter a license key";
            WindowStyle = Eto.Forms.WindowStyle.Default;
            Width = 400;

            var layout = new DynamicLayout();
            layout.DefaultSpacing = new Size(5, 5);
            layout.DefaultPadding = new Padding(5);

            var userKey = new MaskedTextBox(
                new FixedMaskedTextProvider("AAAAAA-AAAAAA-AAAAAA-AAAAAA-AAAAAA-AAAAAA"));

            var enterBtn = new Button {Text = "Activate"};
            enterBtn.Click += (sender, e) =>
            {
                // Trimmed and upper-cased before checking, so a typed "ab12cd-..." is accepted and
                // returned as "AB12CD-...".
                var key = userKey.Text.Trim().ToUpper();
                // Exactly six blocks of six letters or digits joined by five hyphens, 41
                // characters in all.
                var pattern = "^([A-Z0-9]{6}-){5}[A-Z0-9]{6}$";
                var isValid = Regex.IsMatch(key, pattern);
                if (!isValid)
                {
                    MessageBox.Show(this, "Input license key doesn't match the following format\n" +
                                          "XXXXXX-XXXXXX-XXXXXX-XXXXXX-XXXXXX-XXXXXX",
                        MessageBoxType.Error);
                    // Returning here keeps the dialog open so the user can correct the key.
                    return;
                }

                // pass the key to the caller
                Close(key);
            };

            AbortButton = new Eto.Forms.Button {Text = "Close"};
            AbortButton.Click += (sender, e) =>
            {
                // Closing without an argument leaves Result at its default, null.
                Close();
            };

            layout.AddRow("Enter a new license key");
            layout.AddRow(userKey);
            layout.AddSeparateRow(null, enterBtn, AbortButton, null);

            Content = layout;
        }
        #endregion
    }
}
