/*
 * Tests the Grasshopper components for cloud projects, recipes and runs, with nobody signed in.
 * Recipe builds a sample recipe used by the run and code-generation tests. Solved gives each
 * component a fresh document and model, sets its inputs by name and solves it once. The tests
 * check that the components report the missing login, that the user inputs join the run plan after
 * the recipe's own inputs, and the Python code written for a recipe.
 */
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using PollinationSDK;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zaldetec.GH;
using Zaldetec.UI.Info;

namespace Zaldetec.Tests
{
    /// <summary>
    /// The Grasshopper plug-in of cloud projects, recipes and runs (001), solved as the example host does it; nobody is
    /// signed in and the service cannot be reached.
    /// </summary>
    public class GrasshopperCloudTests
    {
        /// <summary>A recipe with a required whole-number input shown under another name, a text input and one output.</summary>
        static RecipeInfo Recipe() => new RecipeInfo(new RecipeInterface
        {
            Metadata = new MetaData { Name = "daylight-factor", Tag = "0.2.0" },
            Inputs = new List<object>
            {
                new DAGStringInput { Name = "label", Description = "Run label" },
                new DAGIntegerInput
                {
                    Name = "grid-size", Description = "Grid size", Required = true,
                    Alias = new List<object> { new DAGIntegerInputAlias { Name = "_grid_size", Description = "Sensor spacing", Platform = { "grasshopper" } } }
                },
            },
            Outputs = new List<object> { new DAGOutput { Name = "results", Description = "Daylight factor values" } }
        }, "ladybug-tools", "grasshopper");

        /// <summary>
        /// Inputs are matched by parameter name. NewDoc runs before the component is created, so it
        /// sees an empty model.
        /// </summary>
        static GH_Component Solved(Type type, params (string, object)[] inputs)
        {
            CoreTests.NewDoc();
            var component = Instances.ComponentServer.CreateComponent(type);
            foreach (var (name, value) in inputs)
                component.SetInput(name, value);
            component.Solve();
            return component;
        }

        [Fact]
        public void HostLoadsBothPlugInsAndListsTheirComponents()
        {
            // The example host is run with no arguments, and its console output is captured. The
            // expected lines list each component indented by two spaces, with a second name in
            // brackets.
            var text = CoreTests.Told(() => Example.Program.RunGrasshopper(new string[0]));

            Assert.Contains("Loaded PollinationGH", text);
            Assert.Contains("  PO Room (Room)", text);
            Assert.Contains("  Setup Runs (Setup Runs)", text);
            Assert.Contains("  User Inputs (User Inputs)", text.ToString());
        }

        [Fact]
        public void AddProjectAsksToLoginFirst()
        {
            // Even with a name and _create set to true, nothing is made: the component gives one
            // error and its first output stays empty.
            var component = Solved(typeof(AddProject), ("_name", "acme/demo"), ("_create", true));

            Assert.Contains("Login to Pollination cloud is required", Assert.Single(component.RuntimeMessages(GH_RuntimeMessageLevel.Error)));
            Assert.Empty(component.GetOutput(0));
        }

        [Fact]
        public void GetProjectAsksToLoginFirst()
        {
            var component = Solved(typeof(GetProject), ("_name", "demo"));

            Assert.Contains("Login to Pollination cloud is required", Assert.Single(component.RuntimeMessages(GH_RuntimeMessageLevel.Error)));
            Assert.Empty(component.GetOutput(0));
        }

        [Fact]
        public void SetupRunsWithoutARecipeAsksToLoginFirst()
        {
            var component = Solved(typeof(SetupRuns));

            Assert.Equal("Login First!", component.Message);
            Assert.Empty(component.GetOutput(0));
        }

        [Fact]
        public void LoginBlockTellsThatNobodyIsSignedIn()
        {
            var component = Solved(typeof(LoginComponent));

            Assert.Equal("Login First!", component.Message);
            Assert.Contains("Nobody is signed in", Assert.Single(component.RuntimeMessages(GH_RuntimeMessageLevel.Warning)));
            Assert.Empty(component.GetOutput(0));
        }

        [Fact]
        public void UserInputsBecomeTheRunsInputsAfterTheRecipeInputs()
        {
            // Gives the first user input the value "first"; the second input is then renamed to
            // wwr and set to " 0.4 ".
            var userInputs = Solved(typeof(UserInputs), ("user_input_1", "first"));
            userInputs.Params.Input[1].NickName = "wwr";
            userInputs.SetInput(1, " 0.4 ");
            // Solved again so that the output includes the renamed second input; its value reaches
            // the plan as "wwr=0.4", without the surrounding spaces.
            userInputs.Solve();

            // A static Setup Runs as read back from a saved file: the recipe, and the inputs made from it.
            var setupRuns = Instances.ComponentServer.CreateComponent(typeof(SetupRuns));
            // The chunk marks the component as static and holds the recipe JSON and its owner, as
            // a saved file would.
            var saved = new GH_Chunk("SetupRuns");
            saved.SetBoolean("_isStaticComponent", true);
            saved.SetString("RecipeJsonString", Recipe().RecipeJsonString);
            saved.SetString("Owner", "ladybug-tools");
            setupRuns.Read(saved);
            // The two inputs are registered at positions 0 and 1, as made from the recipe. The
            // whole-number input takes its alias _grid_size, and the optional label is left unset.
            setupRuns.Params.RegisterInputParam(new Param_Integer { Name = "_grid_size" }, 0);
            setupRuns.Params.RegisterInputParam(new Param_String { Name = "label", Optional = true }, 1);
            setupRuns.SetInput("_grid_size", 4);
            setupRuns.SetInput("_user_inputs_", userInputs.GetOutput(0).Single());
            setupRuns.Solve();

            Assert.Empty(setupRuns.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.True(setupRuns.GetOutput(0).Single().CastTo(out RunPlan plan));
            var inputs = plan.Inputs.Select(e => (JobArgument)e.Obj).Select(e => $"{e.Name}={e.Value}");
            // The expected order is the recipe input under its recipe name (grid-size, not the
            // alias), then the user inputs in their own order. The unset label is absent.
            Assert.Equal(new[] { "grid-size=4", "user_input_1=first", "wwr=0.4" }, inputs);
        }

        [Fact]
        public void RecipeGeneratorWritesThePythonComponent()
        {
            // Writes the generated component's code to a file and returns its path; no third
            // argument is given.
            var path = new PythonRecipeGen(new SetupRuns(), Recipe(), null).ExtractRecipe();
            var code = File.ReadAllText(path);

            // The input is documented under its grasshopper alias, with the alias's description
            // rather than the recipe's "Grid size".
            Assert.Contains("        _grid_size: Sensor spacing\n", code);
            Assert.Contains("ghenv.Component.Name = 'HB daylight-factor'", code);
            Assert.Contains("    recipe = Recipe('daylight-factor')\n", code);
            // In the run code each recipe input is set by its recipe name from the variable named
            // by its alias.
            Assert.Contains("    recipe.input_value_by_name('grid-size', _grid_size)\n", code);
            Assert.Contains("    recipe.input_value_by_name('label', label)\n", code);
            Assert.Contains("    results = recipe_result(recipe.output_value_by_name('results', project_folder))\n", code);
        }
    }
}
