using System.Collections.Generic;
using PollinationSDK;
using PollinationSDK.Api;

namespace Zaldetec.UI
{
    /// <summary>
    /// Picks a cloud project; the result is null when closed without a choice.
    /// </summary>
    public class ProjectsDialog : CloudListDialog<Project, Project>
    {
        /// <summary>
        /// With ownedOnly only the signed-in user's projects are listed.
        /// </summary>
        public ProjectsDialog(bool ownedOnly)
            : base("Select a project", "Project", p => $"{p.Owner?.Name}/{p.Name}")
        {
            var owner = ownedOnly ? new List<string> { Helper.CurrentUser?.Username } : null;
            Load(() => new ProjectsApi().ListProjects(owner).Resources);
        }

        protected override void OnPicked(Project item) => Close(item);
    }
}
