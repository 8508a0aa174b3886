/*
 * Shows a dialog for managing simulation job results and loading a chosen run's input or output
 * assets into Rhino. Every control in LoadResultDialog is bound to a LoadResultViewModel, and the
 * view model holds the job list, the current job, the run and the asset selections. Choosing a job
 * cascades through the view model's setters: it refreshes the folder, the asset lists, their first
 * selections and the run ID. Add and remove commands also copy the job list into the current
 * model's ResultPackages. The load command checks these selections and then hands them to
 * HandlerHelper.LoadResult.
 */
using Core;
using Core.Runner;
using Eto.Drawing;
using Eto.Forms;
using Zaldetec.UI;
using Zaldetec.UI.ViewModel;
using PollinationSDK;
using PollinationSDK.Api;
using PollinationSDK.Wrapper;
using Rhino;
using RhinoHandlers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using static Core.Utility;

namespace Zaldetec.RH.UI
{
    /// <summary>
    /// Modal dialog whose controls are all bound to a LoadResultViewModel. The view model receives
    /// this dialog so that its commands can read the grid selection and use the dialog as the
    /// parent of child dialogs.
    /// </summary>
    public class LoadResultDialog : Dialog
    {
        /// <summary>
        /// Public because the view model's load command reads the selected row directly. Its
        /// DataStore and SelectedItem are bound two-way to JobResults and CurrentJob.
        /// </summary>
        public GridView GridView;
        private LoadResultViewModel _ViewModel;
        /// <summary>
        /// Load Result dialog
        /// </summary>
        public LoadResultDialog(List<JobResultPackage> results)
        {
            string title = "Results Manager (WIP)";
            // The staging marker is added once, when the dialog is built, so the title does not
            // change if the server setting changes while the dialog is open.
            if (LoginHelper.UseStagingServer) title += " [Staging Server]";
            Title = title;
            Width = 600;
            Padding = new Padding(4);

            // The view model is created before any binding, so its constructor has already filled
            // JobResults and chosen the first job by the time the controls bind.
            var vm = new LoadResultViewModel(results, this);
            _ViewModel = vm;

            var addJob = new Button { Text = "Add" };
            addJob.Command = vm.AddJobCommand;

            var removeJob = new Button { Text = "Remove" };
            removeJob.Command = vm.RemoveJobCommand;

            // available jobs
            GridView = GenGridView();
            GridView.Bind(x => x.DataStore, vm, x => x.JobResults, DualBindingMode.TwoWay);
            // Changing the grid selection sets CurrentJob, which refreshes the run button and both
            // asset drop-downs.
            GridView.SelectedItemBinding.Bind(vm, x => x.CurrentJob, DualBindingMode.TwoWay);

            var selectRun = new Button
            {
                Text = "The first available run"
            };
            // The button text follows CurrentRunID one way, so it shows the chosen run's ID in
            // place of the placeholder once one is set.
            selectRun.Bind(x => x.Text, vm, m => m.CurrentRunID);
            selectRun.Command = vm.SelectRunCommand;

            var loadInputEnable = new CheckBox() { Text = "Input Asset:", Width = 120 };
            // Each checkbox shares one flag with its drop-down. Unchecking it disables the list
            // and makes the load command pass null for that asset. Input loading starts off and
            // output loading starts on.
            loadInputEnable.Bind(x => x.Checked, vm, x => x.LoadInputEnabled);

            var loadInput = new DropDown();
            loadInput.Bind(x => x.Enabled, vm, m => m.LoadInputEnabled);
            loadInput.Bind(x => x.DataStore, vm, m => m.RunInputsAvailable);
            loadInput.Bind(x => x.SelectedValue, vm, m => m.CurrentRunInput);
            // Input assets are listed by Name, while output assets below are listed by AliasName.
            loadInput.ItemTextBinding = Binding.Property<RunInputAsset, string>(a => a.Name);

            var loadOutputEnable = new CheckBox() { Text = "Output Asset:", Width = 120 };
            loadOutputEnable.Bind(x => x.Checked, vm, x => x.LoadResultEnabled);

            var loadOutput = new DropDown();
            loadOutput.Bind(x => x.Enabled, vm, m => m.LoadResultEnabled);
            loadOutput.Bind(x => x.DataStore, vm, m => m.RunOutputsAvailable);
            loadOutput.Bind(x => x.SelectedValue, vm, m => m.CurrentRunResult);
            loadOutput.ItemTextBinding = Binding.Property<RunOutputAsset, string>(a => a.AliasName);

            var openRFolder = new Button { Text = "ResultFolder" };
            openRFolder.Command = vm.OpenFolderCommand;

            var apply = new Button { Text = "Load" };
            apply.Command = vm.LoadResultCommand;

            var close = new Button { Text = "Close" };
            // As the AbortButton, Close also responds to the Escape key, and its click handler
            // closes the dialog.
            AbortButton = close;
            AbortButton.Click += (s, e) => Close();

            var layout = new DynamicLayout();
            layout.DefaultSpacing = new Size(4, 4);
            layout.DefaultPadding = new Padding(4);

            layout.AddSeparateRow("Available Jobs:", null, addJob, removeJob);
            layout.AddSeparateRow(GridView);

            

            layout.AddSeparateRow("Run:", selectRun);

            layout.BeginGroup("Load Assets");
            layout.AddSeparateRow(loadInputEnable, loadInput);

            layout.AddSeparateRow(loadOutputEnable, loadOutput);
            layout.EndGroup();


            // Null entries in a row are stretchable spacers that place Load and Close between gaps
            // and push ResultFolder to the right. The trailing null row takes the leftover height,
            // so the rows stay at the top.
            layout.AddSeparateRow(null, apply, AbortButton, null, openRFolder);
            layout.AddRow(null);
            Content = layout;
        }

        /// <summary>
        /// Builds a fixed-height grid with three text columns and one checkbox column for each
        /// JobResultPackage. Each cell reads its value through a delegate that uses ?., so a null
        /// row item shows empty cells instead of throwing.
        /// </summary>
        private GridView GenGridView()
        {
            var gridview = new GridView();
            gridview.Height = 250;
            gridview.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell
                {
                    Binding = Binding.Delegate<JobResultPackage, string>(r => r?.DisplayName)
                },
                HeaderText = "Name"
            });

            gridview.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell
                {
                    Binding = Binding.Delegate<JobResultPackage, string>(r => r?.Recipe)
                },
                HeaderText = "Recipe"
            });

            gridview.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell
                {
                    Binding = Binding.Delegate<JobResultPackage, string>(r => r?.JobDescription)
                },
                HeaderText = "Description"
            });

            gridview.Columns.Add(new GridColumn
            {
                DataCell = new CheckBoxCell
                {
                    Binding = Binding.Delegate<JobResultPackage, bool?>(r => r?.IsCloudJob)
                },
                HeaderText = "IsCloudJob"
            });

            return gridview;
        }

        private void CloseControl(object s, EventArgs e)
        {
            Close();
        }
    }

    /// <summary>
    /// Holds the dialog's state and commands. Property setters notify through Set, and several of
    /// them cascade into dependent properties, so the order of assignments matters.
    /// </summary>
    public class LoadResultViewModel : ViewModelBase
    {
        private LoadResultDialog _control;

        /// <summary>
        /// Only a non-empty list seeds the collection. The first package becomes CurrentJob, which
        /// in turn fills the run and asset properties. The dialog reference is stored afterwards,
        /// and nothing in that cascade reads _control.
        /// </summary>
        public LoadResultViewModel(List<JobResultPackage> results, LoadResultDialog control)
        {
            if (results != null && results.Any())
            {
                JobResults.AddRange(results);
                CurrentJob = results.FirstOrDefault();
            }

            _control = control;
        }

        #region Properties 

        private JobResultPackage _currentJob;
        public JobResultPackage CurrentJob
        {
            get { return _currentJob; }
            set
            {
                // A null value is ignored, so the previous job stays current. Assigning the job
                // that is already current also does nothing.
                if (value != null && _currentJob != value)
                {

                    Set(() => _currentJob = value);

                    // update other UI components
                    SaveAsFolder = value.SavedLocalPath;
                    // Assigning the asset lists also selects their first entries, through the
                    // RunInputsAvailable and RunOutputsAvailable setters.
                    RunInputsAvailable = value.RunInputAssets;
                    RunOutputsAvailable = value.RunOutputAssets;
                    // Only the run ID is copied; the RunInfo picked for a previous job is cleared.
                    _currentRun = null;
                    // The job's stored run ID may be null or empty. In that case LoadResultCommand
                    // refuses to load until a run is picked.
                    CurrentRunID = value.SelectedRunID;
                }
            }
        }

        /// <summary>
        /// SaveAsFolder
        /// </summary>
        private string _SaveAsFolder;
        public string SaveAsFolder
        {
            get { return _SaveAsFolder; }
            set
            {
                if (_SaveAsFolder != value)
                {
                    Set(() => _SaveAsFolder = value);
                }

            }
        }

        /// <summary>
        /// JobResults
        /// </summary>
        private Eto.ExtendedObservableCollection<JobResultPackage> _jobResults = new Eto.ExtendedObservableCollection<JobResultPackage>();
        /// <summary>
        /// The constructor and the commands only change the contents of this collection. The setter
        /// swaps the instance without raising a change notification.
        /// </summary>
        public Eto.ExtendedObservableCollection<JobResultPackage> JobResults
        {
            get
            {
                return _jobResults;
            }
            set
            {
                _jobResults = value;

            }
        }

        /// <summary>
        /// CurrentRunID
        /// </summary>
        private string _CurrentRunID;
        public string CurrentRunID
        {
            get { return _CurrentRunID; }
            set
            {
                if (_CurrentRunID != value)
                {
                    Set(() => _CurrentRunID = value);
                }

            }
        }

        /// <summary>
        /// CurrentRun Info
        /// </summary>
        private RunInfo _currentRun;
        public RunInfo CurrentRun
        {
            get { return _currentRun; }
            set
            {
                if (_currentRun != value)
                {

                    // Setting a run also overwrites CurrentRunID with its RunID, which keeps the
                    // button text in step. CurrentJob's setter bypasses this property and clears
                    // the field directly.
                    Set(() => _currentRun = value);

                    CurrentRunID = value.RunID;
                }
            }
        }

        /// <summary>
        /// LoadInputEnabled
        /// </summary>
        private bool _loadInputEnabled = false;
        public bool LoadInputEnabled
        {
            get { return _loadInputEnabled; }
            set
            {
                // Raises a change notification on every assignment, even when the value is
                // unchanged.
                Set(() => _loadInputEnabled = value);

            }
        }

        /// <summary>
        /// CurrentRunInput
        /// </summary>
        private RunInputAsset _currentRunInput;
        public RunInputAsset CurrentRunInput
        {
            get { return _currentRunInput; }
            set
            {
                if (CurrentRunInput != value)
                {
                    Set(() => _currentRunInput = value);
                }

            }
        }

        /// <summary>
        /// RunInputsAvailable.
        /// </summary>
        private List<RunInputAsset> _RunInputsAvailable;
        public List<RunInputAsset> RunInputsAvailable
        {
            get { return _RunInputsAvailable; }
            set
            {
                if (_RunInputsAvailable != value)
                {
                    Set(() => _RunInputsAvailable = value);

                    // Whenever the list changes, the first input becomes the selection. A null or
                    // empty list leaves CurrentRunInput null.
                    CurrentRunInput = RunInputsAvailable?.FirstOrDefault();
                }

            }
        }

        /// <summary>
        /// LoadResultEnabled
        /// </summary>
        private bool _loadResultEnabled = true;
        public bool LoadResultEnabled
        {
            get { return _loadResultEnabled; }
            set
            {
                Set(() => _loadResultEnabled = value);

            }
        }

        /// <summary>
        /// CurrentRunResult
        /// </summary>
        private RunOutputAsset _currentRunResult;
        public RunOutputAsset CurrentRunResult
        {
            get { return _currentRunResult; }
            set
            {
                if (CurrentRunResult != value)
                {
                    Set(() => _currentRunResult = value);
                }

            }
        }

        /// <summary>
        /// RunOutputsAvailable.
        /// </summary>
        private List<RunOutputAsset> _RunResultsAvailable;
        public List<RunOutputAsset> RunOutputsAvailable
        {
            get { return _RunResultsAvailable; }
            set
            {

                if (RunOutputsAvailable != value)
                {
                    Set(() => _RunResultsAvailable = value);

                    // Same rule as for inputs: a new list selects its first output, and a null or
                    // empty list leaves CurrentRunResult null.
                    CurrentRunResult = RunOutputsAvailable?.FirstOrDefault();
                }

            }
        }
        #endregion


        #region Commands

        #region Available Jobs
        public ICommand AddJobCommand
        {
            // Each read builds a new RelayCommand, and the dialog reads it once while binding.
            // Running it pops up a context menu that offers cloud or local jobs.
            get => new RelayCommand(() =>
            {
                var menuAddJob = new ContextMenu();
                var addCloudJob = new ButtonMenuItem
                {
                    Text = "Cloud Job",
                    Command = AddCloudJobCommand,
                };
                menuAddJob.Items.Add(addCloudJob);

                var addLocalJob = new ButtonMenuItem
                {
                    Text = "Local Job",
                    Command = AddLocalJobCommand
                };
                menuAddJob.Items.Add(addLocalJob);
                menuAddJob.Show();
            });
        }

        public ICommand RemoveJobCommand
        {
            get => new RelayCommand(() =>
            {
                var currentJob = CurrentJob;

                if (currentJob == null)
                {
                    MessageBox.Show("Nothing is selected.");
                    return;
                }

                // Removal works by reference on the captured job, so the grid updates through the
                // observable collection.
                JobResults.Remove(currentJob);

                // The model's ResultPackages receives a fresh copy of the list after every add or
                // remove, so the stored packages match the grid.
                ModelEntity.CurrentModel.ResultPackages = JobResults.ToList();

                // When the list is now empty, FirstOrDefault returns null, which the CurrentJob
                // setter ignores.
                CurrentJob = JobResults.FirstOrDefault();
            });
        }

        public ICommand OpenFolderCommand
        {
            get => new RelayCommand(() =>
            {
                var currentJob = CurrentJob;

                if (currentJob == null)
                {
                    MessageBox.Show("Nothing is selected.");
                    return;
                }

                // Opens the job's SavedLocalPath, the same value that CurrentJob copies into
                // SaveAsFolder.
                OpenFolder(currentJob.SavedLocalPath);
            });
        }
        #endregion

        public ICommand LoadResultCommand
        {
            get => new RelayCommand(() =>
            {
                // The job is taken from the grid's selection rather than from CurrentJob; the two
                // are bound together two-way.
                var resultPackage = _control.GridView.SelectedItem as JobResultPackage;

                if (resultPackage == null)
                {
                    MessageBox.Show("Nothing is selected.");
                    return;
                }

                // Either a picked RunInfo or just a run ID is enough. After switching jobs, only
                // the ID is set.
                if (CurrentRun == null && string.IsNullOrEmpty(CurrentRunID))
                {
                    MessageBox.Show("Please select a valid run.");
                    return;
                }

                // An enabled asset kind must have a selection. A disabled kind is not checked
                // here.
                if (LoadInputEnabled && (CurrentRunInput == null))
                {
                    MessageBox.Show("There is no available input to be loaded to Rhino.");
                    return;
                }

                if (LoadResultEnabled && (CurrentRunResult == null))
                {
                    MessageBox.Show("There is no available result to be loaded to Rhino.");
                    return;
                }

                Action<string> reportMessage = s => RhinoApp.WriteLine(s);

                // Assets whose checkbox is off are passed as null, even when a selection exists in
                // the drop-down.
                var resultAsset = CurrentRunResult;
                if (!LoadResultEnabled) resultAsset = null;

                var inputAsset = CurrentRunInput;
                if (!LoadInputEnabled) inputAsset = null;

                // LoadResult is started without awaiting, so the command returns at once and any
                // failure is reported inside LoadResult.
                var result = LoadResult(resultPackage, CurrentRun, inputAsset, resultAsset, CurrentRunID, reportMessage);
            });
        }

        public ICommand AddCloudJobCommand
        {
            get => new RelayCommand(() =>
            {
                // Without a signed-in user, the login check runs and the command stops. The user
                // must press Add again after logging in.
                if (Helper.CurrentUser == null)
                {
                    LoginHelper.CheckIfLoggedIn();
                    return;
                }

                var defaultProject = Helper.GetAProject(Helper.CurrentUser.Username, "demo");

                var jobsDialog = new JobsDialog(defaultProject);
                // The jobs dialog returns an empty or null string when nothing is chosen.
                var jobID = jobsDialog.ShowModal(_control);

                if (string.IsNullOrEmpty(jobID))
                    return;

                // For example, "ownerA/projB/job42" gives owner ownerA, project projB and job ID
                // job42, and the project is then looked up from the first two parts.
                var ids = jobID.Split('/'); //owner/project/jobid
                var project = Helper.GetAProject(ids[0], ids[1]);

                var jobInfo = new ScheduledJobInfo(project, ids[2]);

                var jobResult = new JobResultPackage(jobInfo);

                JobResults.Add(jobResult);

                ModelEntity.CurrentModel.ResultPackages = JobResults.ToList();

                // set current result
                CurrentJob = jobResult;
                // This must come after the CurrentJob assignment, which clears the run. Here run
                // index 0 is selected, and its RunID replaces the job's stored run ID.
                CurrentRun = jobInfo.GetRunInfo(0);
            });
        }

        public ICommand AddLocalJobCommand
        {
            get => new RelayCommand(() =>
            {
                var selectFolderDlg = new SelectFolderDialog();

                selectFolderDlg.Title = "Select a simulation result folder";

                if (selectFolderDlg.ShowDialog(_control) != DialogResult.Ok) return;
                var localFolder = selectFolderDlg.Directory;

                // check if the directory is available
                if (!Directory.Exists(localFolder))
                {
                    MessageBox.Show(_control, "Directory doesn't exist anymore!");
                    return;
                }

                // GetFiles looks only at the folder's top level, so a folder that holds only
                // subfolders counts as empty.
                if (!Directory.GetFiles(localFolder).Any())
                {
                    MessageBox.Show(_control, "Directory is empty!");
                    return;
                }

                // The folder becomes a single run, which is wrapped in a job and a package just
                // like a cloud job. No run is set afterwards, so the run ID comes from the
                // package.
                var runInfo = RunInfo.LoadFromLocalFolder(selectFolderDlg.Directory);
                var jobInfo = new ScheduledJobInfo(runInfo);
                var jobResult = new JobResultPackage(jobInfo);

                JobResults.Add(jobResult);

                ModelEntity.CurrentModel.ResultPackages = JobResults.ToList();

                // set current result
                CurrentJob = jobResult;
            });
        }

        #region private methods

        /// <summary>
        /// Async Load results.
        /// </summary>
        static async Task LoadResult(JobResultPackage resultPackage, RunInfo runInfo, RunInputAsset inputAsset, RunOutputAsset outputAsset,
            string runID, Action<string> reportMessage)
        {
            // Exceptions from the awaited handler, or rethrown from a faulted task, are caught
            // here and shown as a message instead of leaving the command.
            try
            {
                Task task = HandlerHelper.LoadResult(resultPackage, runInfo, inputAsset, outputAsset, runID, reportMessage);

                await task;

                if (task.IsFaulted && task.Exception != null) throw task.Exception.InnerException;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex, "LoadResult: Failed to load results");
            }
        }
        #endregion

        /// <summary>
        /// SelectRunCommand.
        /// </summary>
        public ICommand SelectRunCommand
        {
            get => new RelayCommand(() =>
            {
                if (CurrentJob == null)
                {
                    MessageBox.Show("Nothing is selected.");
                    return;
                }

                var currentJob = CurrentJob;
                // Only cloud jobs can choose among several runs, and doing so also needs a
                // signed-in user.
                if (!currentJob.IsCloudJob)
                {
                    MessageBox.Show("Local job only has one run.");
                    return;
                }

                if (Helper.CurrentUser == null)
                {
                    LoginHelper.CheckIfLoggedIn();
                    return;
                }

                try
                {
                    // get the run info from the id
                    var jobApi = new ProjectsApi();
                    // The project is fetched again from the job's stored owner and name, so the
                    // runs dialog can list the runs of JobID.
                    var project = jobApi.GetProject(currentJob.CloudProjectOwner, currentJob.CloudProjectName);
                    var jobInfo = new ScheduledJobInfo(project, currentJob.JobID);

                    var runDlg = new RunsDialog(jobInfo);
                    var runInfo = runDlg.ShowModal(_control);
                    // Null means the runs dialog was closed without a choice, and the current run
                    // stays as it was.
                    if (runInfo == null) return;

                    // Assigning through CurrentRun also updates CurrentRunID and therefore the run
                    // button's text.
                    CurrentRun = runInfo;
                }
                catch (Exception ex)
                {
                    Utility.ShowMessage(ex, "SelectRunCommand: Failed to select a run");
                    // The error is shown and does not propagate out of the command handler.
                }
            });
        }
        #endregion
    }
}
