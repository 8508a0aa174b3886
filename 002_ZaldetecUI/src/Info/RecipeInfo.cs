using PollinationSDK;
using PollinationSDK.Interface.Io.Inputs;
using System.Collections.Generic;
using System.Linq;

namespace Zaldetec.UI.Info
{
    /// <summary>
    /// RecipeInfo object stores the required information for a Recipe,
    /// i.e name, tags, icons, inputs, outputs, etc. Note that the 'Recipe' here
    /// refers to the base recipe not any recipe input job, thus 'Owner' is included
    /// to differentiate different users' recipe.
    /// </summary>
    public class RecipeInfo
    {

        // RecipeInfo is constructed from
        // a RecipeInterface object from PollinationSDK.
        public string Owner { get; set; }
        /// <summary>
        /// Replacing Recipe changes Name, Tag and the other metadata members, but Inputs, Outputs,
        /// InputArgumentInfos and RecipeJsonString keep the values from the constructor.
        /// </summary>
        public RecipeInterface Recipe { get;  set; }

        // These members are read from RecipeInterface's properties.
        public string Name => Recipe.Metadata.Name;
        public string Tag => Recipe.Metadata.Tag;
        public string Description => Recipe.Metadata.Description;
        public string IconUrl => Recipe.Metadata.Icon;
        public string SourceUrl => Recipe.Source;
        public List<IDag> Inputs { get; set; }
        public List<PollinationSDK.Interface.Io.Outputs.IDag> Outputs { get; set; }
        public List<InputArgumentInfo> InputArgumentInfos { get; set; }
        public string RecipeJsonString { get; set; }
        public string Platform { get; set; }

        public RecipeInfo(RecipeInterface recipe, string owner, string platform)
        {
            Owner = owner;
            Platform = platform;
            Recipe = recipe;
            // Only inputs that implement IDag are kept, so any other input kinds in the recipe
            // never show up in Inputs or InputArgumentInfos.
            Inputs = recipe.Inputs.OfType<IDag>().ToList();

            // Order input by 'Required' tag: required inputs goes first
            Inputs = Inputs.OrderByDescending(e => e.Required)
                        .ThenBy(e => e.Name).ToList();
            Outputs = recipe.Outputs.OfType<PollinationSDK.Interface.Io.Outputs.IDag>().ToList();

            // Create ArgumentInfo from Inputs:
            InputArgumentInfos = new List<InputArgumentInfo>();
            // InputArgumentInfos is built from the sorted Inputs, so entry i here describes
            // Inputs[i].
            foreach (var input in Inputs)
            {
                var argu = new InputArgumentInfo(input, platform);
                InputArgumentInfos.Add(argu);
            }

            // This JSON is a snapshot taken at construction. Later changes to Recipe or Inputs are
            // not in it, and Duplicate starts again from this snapshot.
            RecipeJsonString = recipe.ToJson();
        }


        /// <summary>
        /// Round-tripping through JSON gives the copy its own RecipeInterface, with inputs
        /// reordered and argument details rebuilt.
        /// </summary>
        public RecipeInfo Duplicate()
        {
            return new RecipeInfo(RecipeInterface.FromJson(RecipeJsonString), Owner, Platform);
        }

    }
}
