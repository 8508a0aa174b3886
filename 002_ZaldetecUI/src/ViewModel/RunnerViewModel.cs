using System;
using System.Windows.Input;
using Core.Runner;
using Eto.Forms;

namespace Zaldetec.UI.ViewModel
{
    /// <summary>
    /// View model for the runner settings: the output folder and the simulation tools folder are
    /// kept in the given RunSetting, the CPU number here.
    /// </summary>
    public class RunnerViewModel : ViewModelBase
    {
        readonly RunSetting _setting;

        public string RunFolder
        {
            get => _setting.RunFolder;
            set
            {
                if (_setting.RunFolder == value) return;
                Set(() => _setting.RunFolder = value);
            }
        }

        public string LBTFolder
        {
            get => _setting.LBTFolder;
            set
            {
                if (_setting.LBTFolder == value) return;
                Set(() => _setting.LBTFolder = value);
            }
        }

        /// <summary>
        /// Number of CPUs a local run may use; a double because the NumericStepper binds to it.
        /// </summary>
        public double WorkerNumber
        {
            get => _workerNumber;
            set
            {
                if (_workerNumber == value) return;
                Set(() => _workerNumber = value);
            }
        }
        double _workerNumber = Environment.ProcessorCount;

        public ICommand GetProjectFolderCommand => new RelayCommand(() => RunFolder = SelectFolder(RunFolder));

        public ICommand GetLBTFolderCommand => new RelayCommand(() => LBTFolder = SelectFolder(LBTFolder));

        public RunnerViewModel(RunSetting setting)
        {
            _setting = setting;
        }

        /// <summary>
        /// Asks for a folder starting at the current one; a cancelled dialog keeps the current one.
        /// </summary>
        static string SelectFolder(string current)
        {
            var fd = new SelectFolderDialog { Directory = current };
            return fd.ShowDialog(null) == DialogResult.Ok ? fd.Directory : current;
        }
    }
}
