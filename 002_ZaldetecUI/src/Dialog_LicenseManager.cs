/*
 * Shows the license status for a given product and lets the user sign in, retrieve or return a
 * license, or open license management. All text, colors, enabled states and commands come from a
 * LicenseViewModel built with this dialog and the product name, so the view model changes what the
 * dialog shows as its calls complete.
 */
using Eto.Drawing;
using Eto.Forms;
using Zaldetec.UI.ViewModel;

namespace Zaldetec.UI
{
    public class Dialog_LicenseManager : Dialog
    {
        #region Constructors

        protected LicenseViewModel ViewModel { get; }

        public Dialog_LicenseManager(string product)
        {
            Title = Utility.CheckDialogTitle("Licensing Pollination plugin");
            WindowStyle = Eto.Forms.WindowStyle.Default;
            Width = 400;

            var layout = new DynamicLayout();
            layout.DefaultSpacing = new Size(5, 5);
            layout.DefaultPadding = new Padding(5);

            ViewModel = new LicenseViewModel(this, product);

            // The headline takes both its text and its color from the view model, giving the
            // license state a visual cue.
            var title = new Eto.Forms.Label()
                .Bind(c => c.Text, ViewModel, vm => vm.LicenseState)
                .Bind(c => c.TextColor, ViewModel, _ => _.StatusColor);

            // Only the size changes; the label's existing font family is kept.
            title.Font = new Font(title.Font.Family, 20);


            // explanation text to show below the title.
            // this will be updated based on call results as well.
            var info = new Eto.Forms.Label
            {
                Height = 50
            }.Bind(c => c.Text, ViewModel, vm => vm.LicenseInfo);

            var manageBtn = new Eto.Forms.LinkButton
            {
                Text = "Manage licenses",
            };
            manageBtn.Command = ViewModel.ManageLinkCommand;


            var userName = new Eto.Forms.Button
            { Command = ViewModel.SignInCommand }
            .Bind(c => c.Text, ViewModel, vm => vm.CurrentUserName);

            // Retrieving a license and entering a key are enabled only while EnableEnteringKey is
            // true.
            var retrieveBtn = new Eto.Forms.Button
            {
                Text = "Retrieve License"
            }.Bind(_ => _.Enabled, ViewModel, _ => _.EnableEnteringKey);
            retrieveBtn.Command = ViewModel.RetreveCommand;

            var enterBtn = new Eto.Forms.Button
            {
                Text = "Enter a license key manually"
            }.Bind(_ => _.Enabled, ViewModel, _ => _.EnableEnteringKey);
            enterBtn.Command = ViewModel.EnterKeyCommand;

            var deactivateBtn = new Eto.Forms.Button
            {
                Text = "Return License"
            };
            // Returning the license has no enabled binding, so its availability is left to the
            // command.
            deactivateBtn.Command = ViewModel.DeactivateCommand;

            // Rows stack top to bottom; the null row absorbs extra height so the controls stay at
            // the top.
            layout.AddRow(title);
            layout.AddRow(info);
            layout.AddRow(userName);
            layout.AddRow(manageBtn);
            layout.AddRow(retrieveBtn);
            layout.AddRow(deactivateBtn);
            layout.AddRow(null);
            layout.AddSeparateRow(manageBtn, null);

            Content = layout;
        }
        #endregion
    }
}
