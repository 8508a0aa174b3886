using PollinationSDK;
using System.Collections.Generic;
using System.Linq;

namespace Zaldetec.UI.Info
{
    /// <summary>
    /// One run to be scheduled: the recipe, the project it runs in and its input arguments.
    /// </summary>
    public class RunPlan
    {
        /// <summary>
        /// Project the run belongs to; null until one is chosen.
        /// </summary>
        public Project Project { get; }

        /// <summary>
        /// Recipe to run.
        /// </summary>
        public RecipeInfo Recipe { get; }

        /// <summary>
        /// Input arguments of the run: recipe inputs first, then the user's extra inputs.
        /// </summary>
        public List<AnyOf<JobArgument, JobPathArgument>> Inputs { get; }

        public RunPlan(Project project, RecipeInfo recipe, List<AnyOf<JobArgument, JobPathArgument>> inputs)
        {
            Project = project;
            Recipe = recipe;
            Inputs = inputs;
        }

        /// <summary>
        /// "owner/recipe:tag", the project, then one "name: value" line per input.
        /// </summary>
        public override string ToString()
        {
            var lines = Inputs.Select(e => e.Obj is JobPathArgument p ? $"{p.Name}: {p.Source?.Path}" : $"{((JobArgument)e.Obj).Name}: {((JobArgument)e.Obj).Value}");
            var project = Project == null ? "no project" : $"{Project.Owner?.Name}/{Project.Name}";
            return $"Run {Recipe.Owner}/{Recipe.Name}:{Recipe.Tag} in {project}\n" + string.Join("\n", lines);
        }
    }
}
