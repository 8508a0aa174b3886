/*
 * Generates the Python source of a Grasshopper component that runs a recipe through lbt_recipes,
 * writes it to the temp folder and shows it in a text dialog. ExtractRecipe drives the flow.
 * GenPythonCode builds one string in order: a license header and a docstring listing inputs, the
 * two fixed run inputs and the outputs; then ghenv metadata, imports, and code that sets each
 * recipe input and reads each output. GetOutputNames supplies the output triples used by both the
 * docstring and the result-loading code, so the two lists match. Input names are written with
 * hyphens replaced by underscores so they form Python identifiers.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Zaldetec.UI.Info;
using PollinationSDK;
using PollinationSDK.Interface.Io.Outputs;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Zaldetec.GH
{
    public class PythonRecipeGen
    {
        public SetupRuns RecipeComponent { get; set; }
        public RecipeInfo RecipeInfo { get; set; }
        public Bitmap Icon { get; set; }

        /// <summary>
        /// Stores the component whose Description heads the docstring, the recipe to generate from,
        /// and the given icon.
        /// </summary>
        public PythonRecipeGen(SetupRuns recipeComponent, RecipeInfo userRecipe, Bitmap icon)
        {
            RecipeComponent = recipeComponent;
            RecipeInfo = userRecipe;
            Icon = icon;
        }

        /// <summary>
        /// Writes the Python code of the recipe's component to "HB {recipe name}.py" in the temp
        /// folder, shows it to be pasted into a Python component, and returns the file's path.
        /// </summary>
        public string ExtractRecipe()
        {
            var code = GenPythonCode(RecipeInfo);
            // The file name is "HB " plus the recipe name, so a recipe named "annual-daylight"
            // gives "HB annual-daylight.py" in the temp folder; an existing file of that name is
            // overwritten.
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"HB {RecipeInfo.Name}.py");
            System.IO.File.WriteAllText(path, code);
            // The dialog shows the generated code with the file path as its title.
            Rhino.UI.Dialogs.ShowTextDialog(code, path);
            return path;
        }

        private string GenPythonCode(RecipeInfo recipe)
        {
            // In this verbatim interpolated string a doubled quote yields one quote, so the six
            // quotes become the opening triple quote of the Python docstring.
            string creditsAndDescription = $@"
# Honeybee: A Plugin for Environmental Analysis (GPL)
# This file is part of Honeybee.
#
# Copyright (c) 2020, Ladybug Tools.
# You should have received a copy of the GNU General Public License
# along with Honeybee; If not, see <http://www.gnu.org/licenses/>.
# 
# @license GPL-3.0+ <http://spdx.org/licenses/GPL-3.0+>
# This component is auto-generated from Pollination Recipe on {DateTime.Today.ToLongDateString()}

""""""
{RecipeComponent.Description}
-
    Args:
";
            // add inputs
            foreach (var p in recipe.InputArgumentInfos)
            {
                // Each input becomes one indented Args line, so "grid-filter" is listed as
                // "grid_filter: " plus its description, the same variable name used in the run
                // code below.
                creditsAndDescription += $"        " +
                    $"{p.Name.Replace("-", "_")}: {p.FullDescription}\n";
            }

            // add grasshopper specific inputs at the end
            creditsAndDescription +=
@"        run_settings_: Settings from the ""HB Recipe Settings"" component that specify how the recipe should be run. This can also be a text string of recipe settings.
        _run: Set to True to run the recipe and get results.
";
            // The report output is listed first, ahead of the recipe's own outputs.
            creditsAndDescription += "    Returns:\r\n        report: Reports, errors, warnings, etc.\r\n";
            var outMap = GetOutputNames(recipe.Outputs);
            foreach (var o in outMap)
            {
                creditsAndDescription += $"        {o.Item2}: {o.Item3}\n";
            }

            creditsAndDescription += "\"\"\"";

            // create ghenv info
            creditsAndDescription += $@"

ghenv.Component.Name = 'HB {recipe.Name}'
ghenv.Component.NickName = '{recipe.Name}'
ghenv.Component.Message = '{recipe.Tag}'
ghenv.Component.Category = 'HB-Category'
ghenv.Component.SubCategory = '3 :: Recipes'
ghenv.Component.AdditionalHelpFromDocStrings = '1'
";

            // bring component input and output values
            creditsAndDescription += $@"


try:
    from lbt_recipes.recipe import Recipe
except ImportError as e:
    raise ImportError('\nFailed to import lbt_recipes:\n\t{{}}'.format(e))

try:
    from ladybug_rhino.grasshopper import all_required_inputs, recipe_result
except ImportError as e:
    raise ImportError('\nFailed to import ladybug_rhino:\n\t{{}}'.format(e))

";
            // The generated run code works only when every required input has data and _run is
            // True; it then creates the Recipe by name and sets each input.
            creditsAndDescription += $@"

if all_required_inputs(ghenv.Component) and _run:
    # create the recipe and set the input arguments
    recipe = Recipe('{RecipeInfo.Name}')
";
            foreach (var recipeInfoInputArgumentInfo in RecipeInfo.InputArgumentInfos)
            {
                // Each input is looked up by its DAG name with hyphens kept and given the
                // underscored variable, e.g. input_value_by_name('grid-filter', grid_filter).
                creditsAndDescription +=
                    $"    recipe.input_value_by_name('{recipeInfoInputArgumentInfo.DagInput.Name}', {recipeInfoInputArgumentInfo.Name.Replace("-", "_")})\n";
            }

            // run_settings_ is passed through unchanged, and the project folder that run returns
            // is reused to read each output.
            creditsAndDescription += @"

    # run the recipe
    project_folder = recipe.run(run_settings_, radiance_check=True)

    # load the results
";
            foreach (var o in outMap)
            {
                // Each output variable takes the display name (Item2) but is read by the recipe's
                // own output name (Item1).
                creditsAndDescription += $"    " +
                    $"{o.Item2} = recipe_result(recipe.output_value_by_name('{o.Item1}', project_folder))\n";
            }
            return creditsAndDescription;
        }

        /// <summary>
        /// Returns (recipe output name, Python-safe display name, description) for each output,
        /// where the first alias whose Platform contains "grasshopper" can override the name and
        /// description.
        /// </summary>
        private List<(string, string, string)> GetOutputNames(List<IDag> outputs)
        {
            var outMap = new List<(string, string, string)>();
            foreach (var recipeOutput in outputs)
            {
                string name = recipeOutput.Name;
                string description = recipeOutput.Description;
                string platform = "grasshopper";
                var alias = recipeOutput.Alias?.OfType<IAlias>().ToList().FirstOrDefault(e => e.Platform.Contains(platform));
                // Without such an alias the output's own values stay, so output "sensor-grid"
                // gives ("sensor-grid", "sensor_grid", its description); an alias with a null
                // description also falls back to the output's.
                name = alias?.Name ?? name;
                name = name?.Replace("-", "_");
                description = alias?.Description ?? description;
                outMap.Add((recipeOutput.Name, name, description));
            }
            return outMap;
        }
    }
}
