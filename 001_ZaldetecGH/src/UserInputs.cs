/*
 * A component with a variable number of optional text inputs whose nicknames become keys.
 * SolveInstance collects each non-empty input into a UserInputSet and outputs it. Users add or
 * remove inputs through the variable-parameter interface: CreateParameter builds each new input,
 * and VariableParameterMaintenance renumbers default-named ones as user_input_1, user_input_2 and
 * so on. A nickname change on any input re-runs the solution so a renamed key takes effect.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Zaldetec.GH
{
    public class UserInputs : GH_Component, IGH_VariableParameterComponent
    {
        protected override System.Drawing.Bitmap Icon => Resource.RunSettings;

        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// The base name for inputs and the nickname prefix that VariableParameterMaintenance
        /// treats as renumberable.
        /// </summary>
        private readonly static string _inputParamName = "user_input";

        public UserInputs() : base(
            "User Inputs",
            "User Inputs",
            "User inputs as metadata for each run. Right click on the input" +
            " to change the name. You can zoom in to add more inputs to the " +
            "component or remove extra inputs. Once your component is ready " +
            "connect the output of this component to Setup Runs component " +
            "to add these inputs to each run. You can use these inputs later " +
            "to explore the runs and filter them.",
            "Pollination",
            "Pollination")
        { }

        public override Guid ComponentGuid => new Guid("61DC130C-FB24-4B5F-B5EC-4198B9A2CFAD");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // add two inputs, this will help for the users to see how this component works
            // some of the inputs are extra and user can remove them or add more
            pManager.AddTextParameter(
                _inputParamName, _inputParamName + "_1", 
                "An user's input for extra meta data of a Pollination run.", 
                GH_ParamAccess.item);
            
            pManager.AddTextParameter(
                _inputParamName, _inputParamName + "_2",
                "An user's input for extra meta data of a Pollination run.",
                GH_ParamAccess.item);

            // make all the inputs optional
            pManager[0].Optional = true;
            // Both inputs are optional so the component still solves when either is left empty.
            pManager[1].Optional = true;
            // add even handler to all inputs

            pManager[0].ObjectChanged += InParam_ObjectChanged;
            // These two inputs and each one made by CreateParameter subscribe, so renaming any
            // input triggers a re-solve.
            pManager[1].ObjectChanged += InParam_ObjectChanged;
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "user_inputs", "user_inputs",
                "Extra user's inputs for Pollination run", GH_ParamAccess.item);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            UserInputSet userInputs = new UserInputSet();

            List<IGH_Param> insInputs = Params.Input;
            for (int i = 0, len = insInputs.Count; i < len; i++)
            {
                string value = string.Empty;
                // When an input has no data, value stays empty; empty values are skipped, so an
                // unused input adds no key.
                DA.GetData(i, ref value);
                if (!string.IsNullOrEmpty(value))
                {
                    // map input name to alphanumeric characters
                    string input_name = insInputs[i].NickName;

                    // The nickname is the key, so "room-type" throws and stops the solve with this
                    // error while "room_type" passes; two inputs with the same nickname throw from
                    // AddUserInput.
                    if (!input_name.All(e => char.IsLetterOrDigit(e) || e == '_'))
                    {
                        throw new ArgumentException(
                            $"Invalid input name: {input_name}. " +
                            $"Please only use letters, numbers, and '_' (underscore) for input's name!");
                    }
                    userInputs.AddUserInput(input_name, value);
                }
            }

            // The output is the UserInputSet object itself, carried on a generic parameter.
            DA.SetData(0, userInputs);
        }

        #region IGH_VariableParameterComponent Interface methods

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Inputs may be inserted at any position; the single output is fixed.
            return side == GH_ParameterSide.Input;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // only the input can be removed 
            return side == GH_ParameterSide.Input;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // A new input is an optional text input like the first two; VariableParameterMaintenance
            // then gives it its numbered nickname.
            var param = new Grasshopper.Kernel.Parameters.Param_String
            {
                Name = _inputParamName,
                NickName = _inputParamName,
                Description = "An user's input for extra meta data of a Pollination run.",
                Optional = true
            };
            // Without this subscription, renaming the added input would not refresh the output
            // keys.
            param.ObjectChanged += InParam_ObjectChanged;
            return param;
        }

        // update component if users make changes to inputs
        private void InParam_ObjectChanged(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e)
        {
            // Only nickname changes matter here because the nickname is the key;
            // ExpireSolution(true) recomputes at once.
            if (e.Type == GH_ObjectEventType.NickName)
            {
                ExpireSolution(true);
            }
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        public void VariableParameterMaintenance()
        {
            List<IGH_Param> ins = Params.Input;
            for (int i = 0, len = ins.Count; i < len; i++)
            {
                var In = ins[i];
                // Only nicknames that start with user_input, or equal "Txt", are renumbered, so
                // custom names such as "room" survive; "user_input_abc" also starts with the
                // prefix and is renumbered. Removing the first of three default inputs leaves
                // user_input_1 and user_input_2.
                if (In.NickName.StartsWith(_inputParamName) || In.NickName == "Txt")
                {
                    // input index can be same after adding/removing
                    // to avoid issues I create a unique key for it 
                    string name = $"{_inputParamName}_{i + 1}";
                    // change name and nickname
                    In.NickName = name;
                }
            }
        }
        #endregion
    }
}
