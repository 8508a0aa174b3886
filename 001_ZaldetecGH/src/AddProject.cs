/*
 * Creates a Pollination cloud project from Grasshopper inputs and outputs the new project's slug.
 * Nothing happens until _create is true. SolveInstance reads the inputs, splits an optional owner
 * prefix off the name, and passes them to CreateAProject. CreateAProject falls back to the
 * logged-in user as owner, creates the project, reads it back and can call AddAllRecipes to attach
 * public recipes. Any exception in that path, including the login check, ends as a runtime error
 * on the component.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.Linq;
using PollinationSDK;
using PollinationSDK.Api;

namespace Zaldetec.GH
{
    public class AddProject : BaseComponent
    {
        public AddProject()
          : base("Add a project", "Add project", "Add a new project", "Pollination", "Pollination")
        {
        }

        /// <summary>
        /// Places the component in the fourth group of the Pollination toolbar tab.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("_name", "_name", "Name for the new project. By default, the project will be added to the current user. To create a project under another account, you can specify the account name before the project name with the format: AccountName/ProjectName. For example: pollination/NewDemoProject", GH_ParamAccess.item);
            pManager.AddTextParameter("description_", "description_", "The new project description", GH_ParamAccess.item, "No description");
            pManager.AddBooleanParameter("public_", "public_", "Set to True to create a public project (Default: True)", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("add_recipes_", "add_recipes_", "Set True to add all public recipes to the project (Default: False)\nWARNING: adding all the public recipes to the new project would take a few seconds.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("_create", "_create", "Set True to create the project", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("project", "project", "Newly created project.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool create = false;
            // Index 4 is _create, and it is read before any other input, so any value but true
            // leaves no output and makes no server call.
            DA.GetData(4, ref create);
            if (!create)
                return;

            string name = string.Empty;
            if (DA.GetData(0, ref name) && string.IsNullOrEmpty(name))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid project name");
                return;
            }

            string description = string.Empty;
            DA.GetData(1, ref description);

            bool isPublic = true;
            DA.GetData(2, ref isPublic);

            bool addRecipes = true;
            DA.GetData(3, ref addRecipes);
            try
            {
                // Example: " pollination / NewDemoProject " trims to ["pollination",
                // "NewDemoProject"], giving owner pollination. Input with one part, or three parts
                // such as "a/b/c", leaves owner empty and uses the whole untrimmed input as the
                // project name.
                var splitted = name.Split('/').Select(e => e.Trim()).Where(e => !string.IsNullOrEmpty(e)).ToArray();
                string owner = string.Empty;
                string projectName = name;
                if (splitted.Length == 2)
                {
                    owner = splitted[0];
                    projectName = splitted[1];
                }
                Project project = CreateAProject(owner, projectName, description, isPublic, addRecipes);
                if (project == null)
                    return;

                DA.SetData(0, project.Slug);
            }
            catch(Exception ex)
            {
                // Catches the login check and API failures thrown inside CreateAProject; the
                // helper turns the exception into the message text.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Helper.CheckExceptionIfAuthenticationIssue(ex));
            }
        }

        /// <summary>
        /// Throws ArgumentException when no user is logged in or when creation returns null, and
        /// uses the current user's username when owner is empty.
        /// </summary>
        private Project CreateAProject(string owner, string name, string description = null, bool isPublic = true, bool addRecipts = true)
        {
            if (PollinationSDK.Helper.CurrentUser == null)
            {
                throw new ArgumentException("Login to Pollination cloud is required!\nPlease right click the component to login first!");
            }

            if (string.IsNullOrEmpty(owner))
                owner = PollinationSDK.Helper.CurrentUser.Username;

            var api = new ProjectsApi();
            var createdProject = api.CreateProject(owner, new ProjectCreate(name, description, isPublic));
            if(createdProject == null)
            {
                throw new ArgumentException("Failed to create the project!");
            }

            var projectApi = new ProjectsApi();
            // The project is fetched again by owner and name after creation. This fetched object
            // is what is returned, and it supplies the owner and name for the recipe filters.
            var project = projectApi.GetProject(owner, name);
            if (addRecipts)
                AddAllRecipes(project);
            return project;
        }

        private void AddAllRecipes(Project project)
        {
            var recApi = new RecipesApi();
            // A single listing request is made, so only the recipes in that one response are
            // attached.
            var recipes = recApi.ListRecipes(null, null, null, true, null, null, null, null, null, 100).Resources;
            var proj = new ProjectsApi();
            foreach (var rec in recipes) 
            {
                // Links each recipe to the project with a filter built from the recipe owner's
                // name and the recipe name, one API call per recipe.
                var r = proj.CreateProjectRecipeFilter(project.Owner.Name, project.Name, new ProjectRecipeFilter(rec.Owner.Name, rec.Name, null));
            }
        }

        protected override System.Drawing.Bitmap Icon => Resource.AddProject;

        /// <summary>
        /// Grasshopper finds the component in saved definitions by this GUID, so it must stay
        /// unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("000392E8-5327-4596-8772-F07318A0F4CF");
    }
}
