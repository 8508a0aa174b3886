using PollinationSDK;
using PollinationSDK.Api;

namespace Zaldetec.UI
{
    /// <summary>
    /// Picks a recipe to run in a project; the result is the project and the recipe's owner, name
    /// and latest tag, with a null recipe when closed without a choice.
    /// </summary>
    public class RecipeDialog : CloudListDialog<RecipePublic, (Project, ProjectRecipeFilter)>
    {
        readonly Project _project;

        public RecipeDialog(Project project)
            : base("Select a recipe", "Recipe", r => $"{r.Owner?.Name}/{r.Name}:{r.LatestTag}")
        {
            _project = project;
            Result = (project, null);
            Load(() => new RecipesApi().ListRecipes().Resources);
        }

        protected override void OnPicked(RecipePublic item) => Close((_project, new ProjectRecipeFilter(item.Owner?.Name, item.Name, item.LatestTag)));
    }
}
