using System;
using System.Collections.Generic;
using System.Linq;
using Core.Runner;
using Eto.Drawing;
using Eto.Forms;
using PollinationSDK;
using PollinationSDK.Wrapper;
using Zaldetec.UI.ViewModel;

namespace Zaldetec.UI
{
    /// <summary>
    /// Shows the service's run page for a host program and script language; the jobs the page
    /// schedules are the result, null when none was scheduled.
    /// </summary>
    public class Dialog_RunSimulation : Dialog<List<ScheduledJobInfo>>
    {
        readonly List<ScheduledJobInfo> _jobs = new List<ScheduledJobInfo>();

        public Dialog_RunSimulation(string host, string lang, RunSetting runSetting)
        {
            Title = Utility.CheckDialogTitle("Run a simulation");
            WindowStyle = Eto.Forms.WindowStyle.Default;
            Resizable = true;
            Size = new Size(800, 650);

            var page = new WebView();
            // The page reports each scheduled job by opening "job://owner/project/jobid"; that
            // address is not followed, the job is kept instead.
            page.DocumentLoading += (s, e) =>
            {
                if (e.Uri.Scheme != "job") return;
                e.Cancel = true;
                AddJob(e.Uri.Host + e.Uri.AbsolutePath);
            };
            page.Url = new Uri($"{LoginHelper.PollinationURL}/run?host={host}&lang={lang}");

            // The settings edit the run setting in place: the local output and tools folders.
            var settingsBtn = new Button { Text = "Settings" };
            settingsBtn.Click += (s, e) => new Dialog_Settings(new RunnerViewModel(runSetting)).ShowModal(this);

            AbortButton = new Button { Text = "Close" };
            AbortButton.Click += (s, e) => Close();
            Closing += (s, e) => Result = _jobs.Any() ? _jobs : null;

            var layout = new DynamicLayout();
            layout.DefaultSpacing = new Size(5, 5);
            layout.DefaultPadding = new Padding(5);
            layout.AddRow(page);
            layout.AddSeparateRow(settingsBtn, null, AbortButton);
            Content = layout;
        }

        void AddJob(string path)
        {
            try
            {
                var ids = path.Split('/'); //owner/project/jobid
                _jobs.Add(new ScheduledJobInfo(Helper.GetAProject(ids[0], ids[1]), ids[2]));
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"Failed to get the scheduled job!\n{ex.Message}", MessageBoxType.Error);
            }
        }
    }
}
