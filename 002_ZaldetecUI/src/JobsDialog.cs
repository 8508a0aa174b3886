using PollinationSDK;
using PollinationSDK.Api;

namespace Zaldetec.UI
{
    /// <summary>
    /// Picks a job of a cloud project; the result is "owner/project/jobid", or null when closed
    /// without a choice.
    /// </summary>
    public class JobsDialog : CloudListDialog<CloudJob, string>
    {
        readonly Project _project;

        public JobsDialog(Project project)
            : base("Select a job", "Job", j => $"{j.Id} ({j.Status})")
        {
            _project = project;
            Load(() => new JobsApi().ListJobs(project.Owner.Name, project.Name).Resources);
        }

        protected override void OnPicked(CloudJob item) => Close($"{_project.Owner.Name}/{_project.Name}/{item.Id}");
    }
}
