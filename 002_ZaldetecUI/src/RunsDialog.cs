using PollinationSDK.Wrapper;

namespace Zaldetec.UI
{
    /// <summary>
    /// Picks a run of a job; the result is null when closed without a choice.
    /// </summary>
    public class RunsDialog : CloudListDialog<RunInfo, RunInfo>
    {
        public RunsDialog(ScheduledJobInfo jobInfo)
            : base("Select a run", "Run", r => r.RunID)
        {
            Load(jobInfo.GetRunInfos);
        }

        protected override void OnPicked(RunInfo item) => Close(item);
    }
}
