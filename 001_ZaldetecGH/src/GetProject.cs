/*
 * Looks up an existing Pollination cloud project by name and outputs its slug. SolveInstance first
 * checks for a logged-in user. It then splits an optional owner prefix from the name the same way
 * AddProject does and calls GetAProject. GetAProject fills in the current user's username as owner
 * and queries the projects API. A null result leaves the output empty, and exceptions become a
 * runtime error message.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.Linq;
using PollinationSDK;
using PollinationSDK.Api;

namespace Zaldetec.GH
{
    public class GetProject : BaseComponent
    {
        public GetProject()
          : base("Get a project", "Get project", "Get a project", "Pollination", "Pollination")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("_name", "_name", "Name for getting a project from the current user. To get a project under another account, you can specify the account name before the project name with the format: AccountName/ProjectName. For example: pollination/NewDemoProject", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("project", "project", "A project found.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Checked before the inputs are read, so a logged-out session gets this message
            // directly rather than through the exception handler.
            if (PollinationSDK.Helper.CurrentUser == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Login to Pollination cloud is required!\nPlease right click the component to login first!");
                return; 
            }

            string name = string.Empty;
            if (DA.GetData(0, ref name) && string.IsNullOrEmpty(name))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid project name");
                return;
            }

            try
            {
                // For "pollination/NewDemoProject" the owner is pollination. Input with one part,
                // or more than two parts after trimming, keeps the whole name as the project name
                // with an empty owner.
                var splitted = name.Split('/').Select(e => e.Trim()).Where(e => !string.IsNullOrEmpty(e)).ToArray();
                string owner = string.Empty;
                string projectName = name;
                if (splitted.Length == 2)
                {
                    owner = splitted[0];
                    projectName = splitted[1];
                }

                Project project = GetAProject(owner, projectName);
                if (project == null)
                    return;

                DA.SetData(0, project.Slug);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Helper.CheckExceptionIfAuthenticationIssue(ex));
            }
        }

        private Project GetAProject(string owner, string name)
        {
            // Repeats the login check so this method throws on its own when no user is present,
            // before CurrentUser is dereferenced below.
            if (PollinationSDK.Helper.CurrentUser == null)
            {
                throw new ArgumentException("Login to Pollination cloud is required!\nPlease right click the component to login first!");
            }

            if (string.IsNullOrEmpty(owner))
                owner = PollinationSDK.Helper.CurrentUser.Username;

            var api = new ProjectsApi();
            return api.GetProject(owner, name);
        }

        protected override System.Drawing.Bitmap Icon => Resource.GetProject;

        /// <summary>
        /// Saved Grasshopper definitions locate this component by this GUID, so it must stay
        /// unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("957D4A84-61DE-4459-BC0C-9C97AC198F01");
    }
}
