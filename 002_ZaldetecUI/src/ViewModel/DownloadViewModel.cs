/*
 * Backs a download form. The user signs in, picks a project and a file from it, optionally picks a
 * target folder, then starts a download whose progress is written to StatusText. The commands
 * bound by the view call GetProject, GetFile, Download and Login, and the first three route to
 * Login when PollinationSDK.Helper.CurrentUser is null. The chosen project and file are kept in
 * _project and _file. Download hands them, with a folder, to DownloadFolderAsync, which is not
 * awaited. When that task finishes it fills DownloadedFile and sets ShowDownload, so
 * OpenFileCommand can reveal the result.
 */
using Eto.Forms;
using System;
using System.IO;

using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;


namespace Zaldetec.UI.ViewModel
{
    public class DownloadViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by the constructor, so it refers to the most recently created instance; a later form
        /// replaces an earlier one here.
        /// </summary>
        public static DownloadViewModel Instance;

        readonly Control _control;

        /// <summary>
        /// Lower-case extensions with their dot. GetFile lower-cases the picked name before
        /// comparing, so '.HBJSON' also matches.
        /// </summary>
        readonly string[] _supportedFormat =
            new string[] { ".hbjson", ".dfjson", ".osm" };

        public string CurrentUserName
        {
            // Reading the greeting while signed in also sets SelectedProjectName to
            // '<username>/demo'. Only the label changes; _project keeps whatever GetProject chose.
            get
            {
                if (PollinationSDK.Helper.CurrentUser == null)
                    return "Please sign in";

                SelectedProjectName = PollinationSDK.Helper.CurrentUser.Username + "/demo";

                _currentUserName = PollinationSDK.Helper.CurrentUser.Username;
                var name = $"Hi {_currentUserName}! :)";
                return name;
            }
            set
            {
                // Null or empty becomes the placeholder, which is how the logout branch of Login
                // resets it. The getter never returns the stored value; it rebuilds the greeting
                // from CurrentUser.
                if (string.IsNullOrEmpty(value)) value = "Please sign in";
                if (_currentUserName == value) return;
                Set(() => _currentUserName = value);
            }
        }

        string _currentUserName = "Please sign in";
        public string SelectedFileName
        {
            get => _selectedFile;
            set
            {
                if (_selectedFile == value) return;
                Set(() => _selectedFile = value);
            }
        }
        /// <summary>
        /// 'Select' is the placeholder shown until GetFile accepts a file, and GetProject puts it
        /// back.
        /// </summary>
        string _selectedFile = "Select";
        /// <summary>
        /// Null until GetFile accepts a file with a supported extension. GetProject resets it to
        /// null, so a file picked in one project is not downloaded against another.
        /// </summary>
        PollinationSDK.FileMeta _file = null;
        public string SelectedProjectName
        {
            get
            {
                return _selectedProject;
            }
            set
            {
                // Null or empty assignments are ignored, so the label keeps its last value instead
                // of going blank.
                if (_selectedProject == value || string.IsNullOrEmpty(value)) return;
                Set(() => _selectedProject = value);
            }
        }

        string _selectedProject = "Please sign in";
        /// <summary>
        /// While null, GetFile and Download fall back to the signed-in user's 'demo' project.
        /// </summary>
        PollinationSDK.Project _project = null;

        public string DownloadBtnText
        {
            get
            {
                return _downloadBtnText;
            }
            set
            {
                if (_downloadBtnText == value) return;
                Set(() => _downloadBtnText = value);
            }
        }
        string _downloadBtnText = "Download";
        public string SaveAsBtnText
        {
            get
            {
                return _saveAsBtnText;
            }
            set
            {
                if (_saveAsBtnText == value) return;
                Set(() => _saveAsBtnText = value);
            }
        }

        /// <summary>
        /// Set by SaveAsCommand. While empty, Download writes into a new random folder under the
        /// system temp path.
        /// </summary>
        private string _saveAsPath { get; set; }
        string _saveAsBtnText = "Default";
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

        /// <summary>
        /// Holds the path returned when a download finishes. ClearMessage empties it at each
        /// project or file pick and at each download start, and OpenFileCommand checks it.
        /// </summary>
        public string DownloadedFile { get; private set; }

        public bool ShowDownload
        {
            get
            {
                return _showDownload;
            }
            set
            {
                if (_showDownload == value) return;
                Set(() => _showDownload = value);
            }
        }

        bool _showDownload;

        CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Each read of a command property builds a new RelayCommand around the same method.
        /// </summary>
        public ICommand GetProjectCommand => new RelayCommand(() =>
        {
            GetProject();
        });

        public ICommand GetFileCommand => new RelayCommand(() =>
        {
            GetFile();
        });

        public ICommand StartDownloadCommand => new RelayCommand(() =>
        {
            try
            {
                Download();
            }
            catch (Exception ex)
            {
                MessageBox.Show(_control, ex.Message);
            }

        });

        public ICommand OpenFileCommand => new RelayCommand(() =>
        {
            try
            {
                // Both checks are needed. DownloadedFile is empty before any download or after
                // ClearMessage, and the file may have been moved or deleted since.
                if (string.IsNullOrEmpty(DownloadedFile) || !File.Exists(DownloadedFile))
                {
                    MessageBox.Show("Nothing is downloaded!");
                    return;
                }
                // Opens the folder that contains the file, not the file itself.
                string dir = Path.GetDirectoryName(DownloadedFile);
                Utility.OpenFolder(dir);
            }
            catch (Exception ex)
            {
                MessageBox.Show(_control, ex.ToString());
            }

        });


        public ICommand SaveAsCommand => new RelayCommand(() =>
        {
            try
            {
                var fd = new SelectFolderDialog();

                DialogResult res = fd.ShowDialog(_control);
                // When the dialog is not confirmed, the previous folder, or the temp-folder
                // default, stays in effect.
                if (res == DialogResult.Ok)
                {
                    SaveAsBtnText = fd.Directory;
                    _saveAsPath = fd.Directory;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(_control, ex.Message);
            }

        });

        public ICommand SignInCommand => new RelayCommand(() =>
                                                {
                                                    Login();
                                                });

        /// <summary>
        /// Pre-fills the project label with '&lt;username&gt;/demo' when a user is already signed
        /// in; otherwise the placeholder stays.
        /// </summary>
        public DownloadViewModel(Control control)
        {
            Instance = this;
            _control = control;

            if (PollinationSDK.Helper.CurrentUser != null)
                SelectedProjectName = PollinationSDK.Helper.CurrentUser.Username + "/demo";
        }


        /// <summary>
        /// If nobody is signed in, this starts sign-in instead of opening the dialog. When the
        /// dialog returns a project, the last download result is cleared and the file from the
        /// previous project is forgotten. The label then shows 'owner/name'. A null result changes
        /// nothing.
        /// </summary>
        private void GetProject()
        {
            if (PollinationSDK.Helper.CurrentUser == null)
            {
                Login();
                return;
            }

            ProjectsDialog proj = new ProjectsDialog(true);
            var newProj = proj.ShowModal(_control);
            if (newProj != null)
            {
                ClearMessage();
                _project = newProj;
                _file = null;
                SelectedFileName = "Select";
                SelectedProjectName = $"{_project.Owner.Name}/{_project.Name}";
            }
            return;
        }

        /// <summary>
        /// Opens a file picker on the current project, falling back to the user's 'demo' project.
        /// The picked name is lower-cased and its extension looked up in _supportedFormat. For
        /// example, 'Model.HBJSON' gives '.hbjson', which is accepted: it is stored and its Key is
        /// shown. 'plan.pdf' gives '.pdf', which only raises a message and leaves the previous
        /// selection in place.
        /// </summary>
        private void GetFile()
        {
            if (PollinationSDK.Helper.CurrentUser == null)
            {
                Login();
                return;
            }

            // default to user's "demo" project
            _project = _project ?? PollinationSDK.Helper.GetAProject(PollinationSDK.Helper.CurrentUser.Username, "demo");

            ProjectFolderDialog projFile = new ProjectFolderDialog(_project, null, false, true);
            var newFile = projFile.ShowModal(_control);

            if (newFile != null)
            {
                ClearMessage();
                // make sure extension is valid
                var checkFile = newFile.FileName.ToLower();
                var ext = System.IO.Path.GetExtension(checkFile);
                if (_supportedFormat.Contains(ext))
                {
                    _file = newFile;
                    SelectedFileName = newFile.Key;
                }
                else
                {
                    MessageBox.Show($"Selected file [{checkFile}] is not supported! Only following " +
                     $"formats are valid: {string.Join(", ", _supportedFormat)} ");
                    return;
                }

            }
            return;
        }

        /// <summary>
        /// True from the moment Download starts a transfer until DownloadFolderAsync finishes or
        /// throws. While it is true, the download command only clears it and returns.
        /// </summary>
        bool _runToggle = false;

        /// <summary>
        /// The last result is cleared first, then the guards run in order: sign-in, then the
        /// in-progress flag, then the file selection. A second press during a transfer is therefore
        /// handled before the file check.
        /// </summary>
        private void Download()
        {
            ClearMessage();
            if (PollinationSDK.Helper.CurrentUser == null)
            {
                Login();
                return;
            }

            if (_runToggle)
            {
                ResetFlags();
                return;
            }

            if (_file == null)
            {
                MessageBox.Show($"Please select a file to download first");
                return;
            }


            // default to user's "demo" project
            _project = _project ?? PollinationSDK.Helper.GetAProject(PollinationSDK.Helper.CurrentUser.Username, "demo");

            try
            {
                // Set before the transfer starts; the catch below clears it again if starting
                // throws.
                _runToggle = !_runToggle;
                var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                // Path.GetRandomFileName gives a new name on each call, so each default download
                // gets its own temp folder. A folder chosen through SaveAsCommand takes
                // precedence.
                var saveDir = string.IsNullOrEmpty(_saveAsPath) ? dir : _saveAsPath;

                // The task is not awaited, so Download returns while the transfer continues.
                // Exceptions raised after the first await inside DownloadFolderAsync are handled
                // there, not by the catch below.
                var t = DownloadFolderAsync(_project, _file, saveDir);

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

        private void ClearMessage()
        {
            DownloadedFile = string.Empty;
            ShowDownload = false;
        }

        /// <summary>
        /// Writes '[0%]' to StatusText first, then the percentage passed to the callback (for
        /// example 'Downloading: 42%'), then 'Finished: [100%]'. On completion it clears
        /// _runToggle, publishes the returned path in DownloadedFile and sets ShowDownload. On an
        /// exception it clears the flag, shows the message and rethrows.
        /// </summary>
        public async Task DownloadFolderAsync(PollinationSDK.Project proj, PollinationSDK.FileMeta file, string projectDir)
        {
            try
            {
                ClearMessage();
                Action<string> UpdateMessage = (string msg) => { StatusText = msg; };
                UpdateMessage?.Invoke($"Downloading: [0%]");

                var task = PollinationSDK.Helper.DownloadArtifact(proj, file, projectDir, (int i) =>
                {
                    UpdateMessage?.Invoke($"Downloading: {i}%");
                });
                var res = await task;
                if (task?.Exception != null)
                    MessageBox.Show(task.Exception.ToString(), MessageBoxType.Error);

                ResetFlags();

                UpdateMessage?.Invoke("Finished: [100%]");
                DownloadedFile = res;
                ShowDownload = true;
            }
            catch (Exception ex)
            {
                ResetFlags();
                MessageBox.Show(ex.Message, MessageBoxType.Error);
                throw ex;
            }
        }
        /// <summary>
        /// Works as a toggle. With nobody signed in, it starts the sign-in flow with a callback
        /// that writes the username into CurrentUserName; the callback reads CurrentUser, so it
        /// only works once sign-in has set it. With a user signed in, it asks to log out and, on
        /// Yes, clears CurrentUser and resets the greeting.
        /// </summary>
        public void Login()
        {
            if (PollinationSDK.Helper.CurrentUser == null)
            {
                Action acc = () =>
                {
                    CurrentUserName = PollinationSDK.Helper.CurrentUser.Username;
                };

                LoginHelper.CheckIfLoggedIn(acc);

                return;
            }
            else
            {
                var res = MessageBox.Show($"Do you want to logout {PollinationSDK.Helper.CurrentUser.Name}",
                  "Pollination", MessageBoxButtons.YesNo, MessageBoxType.Question,
                  MessageBoxDefaultButton.Default);

                if (res == DialogResult.No) return;

                PollinationSDK.Helper.CurrentUser = null;
                CurrentUserName = null;
            }
        }
    }
}
