/*
 * Shows a dialog for fetching a model from Pollination and returns the downloaded file's path as
 * its string result. A DownloadViewModel built around the dialog supplies every button's command
 * and label, so signing in, choosing a project and model, picking a folder and starting the
 * download all run through it. Whatever way the dialog closes, the Closing handler copies the view
 * model's DownloadedFile into Result for the caller.
 */
using System;
using System.ComponentModel;
using Eto.Drawing;
using Eto.Forms;
using Zaldetec.UI.ViewModel;

namespace Zaldetec.UI
{
    public class Dialog_Download : Dialog<string>
    {
        protected DownloadViewModel ViewModel { get; }

        #region Constructors

        public Dialog_Download()
        {
            // Construction errors are shown in full and not rethrown, so the dialog may still open
            // with partial or no content.
            try
            {
                // --------------------------------------------------------------------------
                // Set the title, the icon, and other basic Eto.Form properties
                // --------------------------------------------------------------------------
                Title = Utility.CheckDialogTitle("Download a model from Pollination");
                Padding = new Eto.Drawing.Padding(5);
                var layout = new DynamicLayout();
                WindowStyle = Eto.Forms.WindowStyle.Default;
                Resizable = true;

                // Must exist before Initialize, whose bindings and commands all read from it.
                ViewModel = new DownloadViewModel(this);

                // create the main layout
                var mainLayout = Initialize();

                layout.AddSeparateRow(mainLayout);
                layout.AddRow(null); // spacer

                this.Content = layout;
                // Hooked last, so if construction fails no handler touches the view model and
                // Result keeps its default.
                this.Closing += Dialog_Download_Closing;
            }
            catch(Exception ex)
            {
                Eto.Forms.MessageBox.Show(ex.ToString(), "Pollination", MessageBoxType.Information);
            }
        }

        private void Dialog_Download_Closing(object sender, CancelEventArgs e)
        {
            // Runs on every close, so the result is whatever DownloadedFile holds at that moment,
            // not only after a finished download.
            Result = ViewModel.DownloadedFile;
        }

        private DynamicLayout Initialize()
        {
            // panel to keep the buttons together
            var mainLayout = new DynamicLayout();
            mainLayout.Padding = new Eto.Drawing.Padding(4);
            mainLayout.Spacing = new Eto.Drawing.Size(4, 4);
            mainLayout.Width = 400;

            // Labels are bound to view model properties, so each button shows the current account,
            // project, model or folder while its command does the choosing.
            var userName = new Eto.Forms.Button
            { Command = ViewModel.SignInCommand }
            .Bind(c => c.Text, ViewModel, vm => vm.CurrentUserName);

            // Get Project
            var getProject = new Eto.Forms.Button
            {
                Command = ViewModel.GetProjectCommand
            }.Bind(c => c.Text, ViewModel, vm => vm.SelectedProjectName);

            // Get File
            var getFile = new Eto.Forms.Button
            {
                Command = ViewModel.GetFileCommand
            }.Bind(c => c.Text, ViewModel, vm => vm.SelectedFileName);

            // Save As
            var downloadBtn = new Eto.Forms.Button
                {
                    Command = ViewModel.StartDownloadCommand,
                }
                .Bind(_ => _.Text, ViewModel, m => m.DownloadBtnText);

            var saveAsBtn = new Eto.Forms.Button
                {
                    Command = ViewModel.SaveAsCommand,
                }
                .Bind(_ => _.Text, ViewModel, m => m.SaveAsBtnText);


            // status
            var status = new Eto.Forms.Label().Bind(c => c.Text, ViewModel, vm => vm.StatusText);

            // link to output path
            var outputLink = new Eto.Forms.LinkButton
            {
                Text = "Open folder",
            }.Bind(_ => _.Visible, ViewModel, _ => _.ShowDownload);
            // Visible only while ShowDownload is true; opens the location through the view model's
            // command.
            outputLink.Command = ViewModel.OpenFileCommand;


            mainLayout.AddSeparateRow(new Eto.Forms.Label { Text = "Account:",Width=80 }, userName);
            mainLayout.AddRow("Select a project:");
            mainLayout.AddRow(getProject);
            mainLayout.AddRow("Select a model:");
            mainLayout.AddRow(getFile);
            mainLayout.AddRow("Save to directory:");
            mainLayout.AddRow(saveAsBtn);
            mainLayout.AddSeparateRow(downloadBtn);
            // The null cell is a stretchable gap that pushes the folder link to the right of the
            // status text.
            mainLayout.AddSeparateRow(status, " ", null, outputLink);
            mainLayout.AddRow(null);

            return mainLayout;
        }

        #endregion

    }
}
