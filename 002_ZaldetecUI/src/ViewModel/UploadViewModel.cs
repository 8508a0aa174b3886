/*
 * Backs an upload form for one local file given at construction; the user can rename it and choose
 * a project and a folder inside it. Upload copies the file into a new temp folder that mirrors the
 * chosen sub-folder. It then hands that folder to UploadFolderAsync without awaiting it.
 * UploadFolderAsync reports progress in StatusText and finally shows the link, which
 * OpenFileOnPollinationCommand builds from the same project, SubFolder and FileName. _project
 * falls back to the user's 'demo' project when none was chosen, and _runToggle marks an upload in
 * progress.
 */
using Eto.Forms;
using PollinationSDK;

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;


namespace Zaldetec.UI.ViewModel
{
    public class UploadViewModel : ViewModelBase
    {
        public static UploadViewModel Instance;
        readonly Control _control;
        /// <summary>
        /// Fixed at construction; FileName always keeps this file's extension.
        /// </summary>
        readonly string _userFilePath; 

        public string CurrentUserName
        {
            get
            {
                if (Helper.CurrentUser == null)
                    return "Please sign in";

                // Reading the greeting while signed in resets the project label to
                // '<username>/demo'; _project itself is not changed.
                SelectedProjectName = Helper.CurrentUser.Username + "/demo";
     
                _currentUserName = Helper.CurrentUser.Username;
                var name = $"Hi {_currentUserName}! :)";
                return name;
            }
            private set
            {
                if (string.IsNullOrEmpty(value)) value = "Please sign in";
                if (_currentUserName == value) return;
                Set(() => _currentUserName = value);
            }
        }

        string _currentUserName = "Please sign in";
        public string OverrideFileName
        {
            get => _overrideFileName;
            set
            {
                if (_overrideFileName == value) return;
                Set(() => _overrideFileName = value);
            }
        }
        string _overrideFileName; 
        /// <summary>
        /// Renaming keeps the original extension. For 'model.hbjson' with override 'v2' the result
        /// is 'v2.hbjson'; an empty override gives 'model.hbjson' again.
        /// </summary>
        public string FileName => string.IsNullOrEmpty(OverrideFileName) ? Path.GetFileName(_userFilePath) :
                OverrideFileName + Path.GetExtension(_userFilePath);

        public string SubFolderName
        {
            get => _subFolderName;
            set
            {
                if (_subFolderName == value) return;
                Set(() => _subFolderName = value);
            }
        }

        string _subFolderName = "Project root";
        /// <summary>
        /// Maps the 'Project root' label to an empty path. Any other label is used as the folder
        /// path inside the project.
        /// </summary>
        private string SubFolder => SubFolderName == "Project root" ? string.Empty : SubFolderName;

        public string SelectedProjectName
        {
            get
            {
                return _selectedProject;
            }
            set
            {
                if (_selectedProject == value || string.IsNullOrEmpty(value)) return;
                Set(() => _selectedProject = value);
            }
        }

        string _selectedProject = "Please sign in";
        PollinationSDK.Project _project = null;

        public string UploadBtnText
        {
            get
            {
                return _uploadBtnText;
            }
            set
            {
                if (_uploadBtnText == value) return;
                Set(() => _uploadBtnText = value);
            }
        }
        string _uploadBtnText = "Upload";

        public string StatusText
        {
            get
            {
                return _simulationStatusText;
            }
            set
            {
                if (_simulationStatusText == value) return;
                Set(() => _simulationStatusText = value);
            }
        }

        string _simulationStatusText;

        public bool ShowStatus
        {
            get
            {
                return _showStatus;
            }
            set
            {
                if (_showStatus == value) return;
                Set(() => _showStatus = value);
            }
        }

        bool _showStatus;

        public bool ShowLink
        {
            get
            {
                return _showLink;
            }
            set
            {
                if (_showLink == value) return;
                Set(() => _showLink = value);
            }
        }
        /// <summary>
        /// Only shown once an upload has finished; see ResetShowStatus.
        /// </summary>
        bool _showLink = false;

        CancellationTokenSource _cancellationTokenSource;

        public ICommand GetProjectCommand => new RelayCommand(() =>
        {
            GetProject();
        });

        public ICommand GetProjectFolderCommand => new RelayCommand(() =>
        {
            GetSubFolder();
        });

        public ICommand StartUploadCommand => new RelayCommand(() =>
        {
            try
            {
                var filePath = _userFilePath;
                // Checked each time the command runs, because the path was fixed at construction
                // and the file may have gone since.
                if (!File.Exists(filePath))
                {
                    MessageBox.Show($"Invalid input file: {filePath}");
                    return;
                }

                Upload(filePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(_control, ex.Message);
            }

        });

        /// <summary>
        /// Opens the project page with the uploaded file selected. For example, owner 'owner1',
        /// project 'demo', SubFolder 'runs' and FileName 'v2.hbjson' give
        /// '/projects/owner1/demo?file=runs/v2.hbjson&amp;path=runs&amp;tab=files'. At the project
        /// root, path is empty and file becomes '/v2.hbjson'.
        /// </summary>
        public ICommand OpenFileOnPollinationCommand => new RelayCommand(() =>
        {
            try
            {
                if (_project == null)
                {
                    MessageBox.Show(_control, "Please select a project first");
                    return;
                }

                // get relative project path
                var url = LoginHelper.PollinationURL;
                var path = SubFolder;
                var filePath = $"{path}/{FileName}";
                var fileUrl = $"{url}/projects/{_project.Owner.Name}/" +
                    $"{_project.Name}?file={filePath}&path={path}&tab=files";

                var processInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = fileUrl,
                    UseShellExecute = true
                };
                System.Diagnostics.Process.Start(processInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(_control, ex.ToString());
            }

        });

        public ICommand SignInCommand => new RelayCommand(() =>
        {
            Login();
        });


        public UploadViewModel(Control control, string filePath)
        {
            Instance = this;
            _control = control;
            _userFilePath = filePath;
            // Starts as the name without extension, so FileName matches the original file until
            // the user edits it.
            OverrideFileName = Path.GetFileNameWithoutExtension(filePath);
            if (Helper.CurrentUser != null)
                SelectedProjectName = Helper.CurrentUser.Username + "/demo";
        }

        /// <summary>
        /// If nobody is signed in, this starts sign-in. When a project is chosen, the status and
        /// link from the previous upload are hidden and the label shows 'owner/name'.
        /// </summary>
        private void GetProject()
        {
            if (Helper.CurrentUser == null)
            {
                Login();
                return;
            }

            ProjectsDialog proj = new ProjectsDialog(true);
            var newProj = proj.ShowModal(_control);
            if (newProj != null)
            {
                ResetShowStatus(false, false);

                _project = newProj;
                SelectedProjectName = $"{_project.Owner.Name}/{_project.Name}";
            }
            return;
        }

        /// <summary>
        /// Opens the folder picker on the current project, starting at the present SubFolder. The
        /// picked entry's Key becomes the label, and later uploads and the link use it as the path.
        /// </summary>
        private void GetSubFolder()
        {
            if (Helper.CurrentUser == null)
            {
                Login();
                return;
            }

            // default to user's "demo" project
            _project = _project ?? Helper.GetAProject(Helper.CurrentUser.Username, "demo");

            ProjectFolderDialog projFolder = new ProjectFolderDialog(_project, SubFolder, true, false);
            var subFolder = projFolder.ShowModal(_control);

            if (subFolder != null)
            {
                ResetShowStatus(false, false);
                SubFolderName = subFolder.Key;
            }
            return;
        }

        bool _runToggle = false;

        /// <summary>
        /// The guards match the download form: sign-in first, then the in-progress flag. A second
        /// press during an upload only clears the flag.
        /// </summary>
        private void Upload(string filePath)
        {
            if (Helper.CurrentUser == null)
            {
                Login();
                return;
            }

            if (_runToggle)
            {
                ResetFlags();
                return;
            }

            // default to user's "demo" project
            _project = _project ?? Helper.GetAProject(Helper.CurrentUser.Username, "demo");


            try
            {
                _runToggle = !_runToggle;
                string folderPath = filePath;

                // cook special file and model path
                string fileName = FileName;
                string containerDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                // The container stands for the project root. With SubFolder 'runs/a' the copy
                // lands at '<temp>/<random>/runs/a/v2.hbjson'. The container, not projectDir, is
                // uploaded, so the sub-folder structure is part of what is sent.
                string projectDir = string.IsNullOrEmpty(SubFolder) ? containerDir : Path.Combine(containerDir, SubFolder);
                Directory.CreateDirectory(projectDir);

                string newModelPath = Path.Combine(projectDir, fileName);

                // The random directory is new, so the destination does not exist yet; File.Copy
                // without overwrite requires that.
                File.Copy(folderPath, newModelPath);

                // Not awaited, so Upload returns while the transfer continues; UploadFolderAsync
                // handles its own errors.
                var t = UploadFolderAsync(_project, containerDir);

                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, MessageBoxType.Error);
                ResetFlags();
            }
        }

        private void ResetFlags()
        {
            _runToggle = false;
        }

        private void ResetShowStatus(bool show, bool showLink)
        {
            ShowStatus = show;
            // The link only shows together with the status, so (false, true) hides both.
            ShowLink = showLink && show;
        }

        /// <summary>
        /// Each progress callback writes a status such as 'Uploading: [37%]' and shows it without
        /// the link. After the await completes, the flag is cleared and 'Finished: [100%]' appears
        /// with the link. On an exception it clears the flag, shows the message and rethrows.
        /// </summary>
        public async Task UploadFolderAsync(Project proj, string projectDir)
        {
            try
            {
                Action<string> UpdateMessage = (string msg) => { StatusText = msg; };
                Action<int> updateMessageProgress = (int p) =>
                {
                    UpdateMessage?.Invoke($"Uploading: [{p}%]");
                    ResetShowStatus(true, false);
                };

                var task = Helper.UploadDirectoryAsync(proj, projectDir, updateMessageProgress);
                var res = await task;

                if (task?.Exception != null)
                    MessageBox.Show(task.Exception.Message, MessageBoxType.Error);

                ResetFlags();

                UpdateMessage?.Invoke("Finished: [100%]");
                ResetShowStatus(true, true);
            }
            catch (Exception ex)
            {
                ResetFlags();
                MessageBox.Show(ex.Message, MessageBoxType.Error);
                throw ex;
            }
        }
        /// <summary>
        /// Same sign-in and logout toggle as in the download form. The callback reads CurrentUser,
        /// so it only works once sign-in has set it.
        /// </summary>
        public void Login()
        {
            if (Helper.CurrentUser == null)
            {
                Action acc = () =>
                {
                    CurrentUserName = Helper.CurrentUser.Username;
                };

                LoginHelper.CheckIfLoggedIn(acc);

                return;
            }
            else
            {
                var res = MessageBox.Show($"Do you want to logout {Helper.CurrentUser.Name}",
                  "Pollination", MessageBoxButtons.YesNo, MessageBoxType.Question,
                  MessageBoxDefaultButton.Default);

                if (res == DialogResult.No) return;

                Helper.CurrentUser = null;
                CurrentUserName = null;
            }

        }
    }
}
