using Eto.Forms;
using Zaldetec.UI.ViewModel;

namespace Zaldetec.UI.View
{
    /// <summary>
    /// Panel to upload one model file to a folder of a cloud project, driven by an UploadViewModel.
    /// </summary>
    public class UploadPanel : Panel
    {
        protected UploadViewModel ViewModel { get; }

        public UploadPanel(string filePath)
        {
            ViewModel = new UploadViewModel(this, filePath);

            var layout = new DynamicLayout();
            layout.Padding = new Eto.Drawing.Padding(4);
            layout.Spacing = new Eto.Drawing.Size(4, 4);
            layout.Width = 400;

            var userName = new Button { Command = ViewModel.SignInCommand }
                .Bind(c => c.Text, ViewModel, vm => vm.CurrentUserName);
            var getProject = new Button { Command = ViewModel.GetProjectCommand }
                .Bind(c => c.Text, ViewModel, vm => vm.SelectedProjectName);
            var getFolder = new Button { Command = ViewModel.GetProjectFolderCommand }
                .Bind(c => c.Text, ViewModel, vm => vm.SubFolderName);
            // The name is typed without extension; the source file's extension is added.
            var fileName = new TextBox().Bind(c => c.Text, ViewModel, vm => vm.OverrideFileName);
            var uploadBtn = new Button { Command = ViewModel.StartUploadCommand }
                .Bind(c => c.Text, ViewModel, vm => vm.UploadBtnText);

            var status = new Label().Bind(c => c.Text, ViewModel, vm => vm.StatusText)
                .Bind(c => c.Visible, ViewModel, vm => vm.ShowStatus);
            var link = new LinkButton { Text = "Open in browser", Command = ViewModel.OpenFileOnPollinationCommand }
                .Bind(c => c.Visible, ViewModel, vm => vm.ShowLink);

            layout.AddSeparateRow(new Label { Text = "Account:", Width = 80 }, userName);
            layout.AddRow("Select a project:");
            layout.AddRow(getProject);
            layout.AddRow("Select a folder:");
            layout.AddRow(getFolder);
            layout.AddRow("Save as:");
            layout.AddRow(fileName);
            layout.AddSeparateRow(uploadBtn);
            layout.AddSeparateRow(status, " ", null, link);
            layout.AddRow(null);
            Content = layout;
        }
    }
}
