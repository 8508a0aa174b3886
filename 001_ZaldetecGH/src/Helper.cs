/*
 * Shared helpers for the components. One turns an exception into a message for the user, adding
 * re-login advice when the Pollination API answered 403. The other builds a Grasshopper input
 * parameter from a recipe input's description. CreateGHParam picks a parameter class from the
 * input's UI type through local builder functions. Each builder stores the recipe's default as
 * persistent data only when it holds a non-null value. After that, list access, flattening, name,
 * optionality and description are applied to whichever parameter was built.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Zaldetec.UI.Info;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zaldetec.GH
{
    public static class Helper
    {
        internal static string CheckExceptionIfAuthenticationIssue(System.Exception e)
        {
            // When an inner exception exists, its message is shown instead of the outer one; a
            // wrapper whose inner message is "timeout" yields just "timeout".
            var error = e.InnerException?.Message ?? e.Message;

            // Only an ApiException with code 403 gets the log-out and log-in advice prepended; any
            // other code returns the bare message.
            if (e is PollinationSDK.Client.ApiException ex && ex.ErrorCode == 403)
            {
                return "Your authorization has expired. Try right-clicking on the component, logging out, and then logging back in.\n" + error;
            }
            return error;
        }

        /// <summary>
        /// Create a Grasshopper Param based on input type
        /// </summary>
        /// <param name="recipeInputInfo">Recipe input info</param>
        internal static IGH_Param CreateGHParam(InputArgumentInfo recipeInputInfo)
        {
            // helper functions
            IGH_Param AddStringParam(List<dynamic> defaultValue)
            {
                var param = new Param_String();
                // Each builder receives its default wrapped in a one-item list; SkipWhile then Any
                // is true only when some item is non-null, so a null default leaves the parameter
                // without persistent data.
                if (defaultValue != null && defaultValue.SkipWhile(_ => _ == null).Any())
                {
                    // add a default value
                    var data = new GH_Structure<GH_String>();
                    // OfType<string> drops values of any other type, so a non-string default
                    // yields an empty persistent structure rather than an error.
                    data.AppendRange(defaultValue.OfType<string>().Select(_ => new GH_String(_)));
                    param.SetPersistentData(data);
                }

                return param;
            }

            IGH_Param AddIntParam(List<dynamic> defaultValue)
            {
                var param = new Param_Integer();
                if (defaultValue != null && defaultValue.SkipWhile(_ => _ == null).Any())
                {
                    // add a default value
                    var data = new GH_Structure<GH_Integer>();
                    // Only boxed int values pass OfType<int>; a default held as a long or a
                    // double, such as 5L, is dropped and no default appears.
                    data.AppendRange(defaultValue.OfType<int>().Select(_ => new GH_Integer(_)));
                    param.SetPersistentData(data);
                }

                return param;
            }

            IGH_Param AddDoubleParam(List<dynamic> defaultValue)
            {
                var param = new Param_Number();
                if (defaultValue != null && defaultValue.SkipWhile(_ => _ == null).Any())
                {
                    // add a default value
                    var data = new GH_Structure<GH_Number>();
                    // Likewise a boxed int default such as 3 is not a double and is dropped here,
                    // so the Number input gets no default from it.
                    data.AppendRange(defaultValue.OfType<double>().Select(_ => new GH_Number(_)));
                    param.SetPersistentData(data);
                }
                return param;
            }

            IGH_Param AddBooleanParam(List<dynamic> defaultValue)
            {
                var param = new Param_Boolean();
                if (defaultValue != null && defaultValue.SkipWhile(_ => _ == null).Any())
                {
                    // add a default value
                    var data = new GH_Structure<GH_Boolean>();
                    data.AppendRange(defaultValue.OfType<bool>().Select(_ => new GH_Boolean(_)));
                    param.SetPersistentData(data);
                }
                return param;
            }

            IGH_Param AddGenericParam(List<dynamic> defaultValue)
            {
                var param = new Param_GenericObject();
                if (defaultValue != null && defaultValue.SkipWhile(_ => _ == null).Any())
                {
                    // add a default value
                    var data = new GH_Structure<GH_String>();
                    // Generic inputs take any value, so the non-null default is stored as its
                    // ToString() text; an int 3 becomes the text "3".
                    data.AppendRange(defaultValue.Select(_ => new GH_String(_.ToString())));
                    param.SetPersistentData(data);
                }
                return param;
            }

            IGH_Param recipeInput;
            dynamic defaultValue;
            // The default stays dynamic so each builder can filter it by its own element type.
            defaultValue = recipeInputInfo.DefaultValue;

            switch (recipeInputInfo.UIInputType)
            {
                case UIInputType.Generic:
                    recipeInput = AddGenericParam(new List<dynamic>() { defaultValue });
                    break;
                case UIInputType.String:
                    recipeInput = AddStringParam(new List<dynamic>() { defaultValue });
                    break;
                case UIInputType.Integer:
                    recipeInput = AddIntParam(new List<dynamic> { defaultValue });
                    break;
                case UIInputType.Number:
                    recipeInput = AddDoubleParam(new List<dynamic>() { defaultValue });
                    break;
                case UIInputType.Boolean:
                    recipeInput = AddBooleanParam(new List<dynamic> { defaultValue });
                    break;
                // Folder, Path, File and JSON object inputs are all plain text in Grasshopper.
                case UIInputType.Folder:
                    recipeInput = AddStringParam(new List<dynamic> { defaultValue });
                    break;
                case UIInputType.Path:
                    recipeInput = AddStringParam(new List<dynamic> { defaultValue });
                    break;
                case UIInputType.File:
                    recipeInput = AddStringParam(new List<dynamic> { defaultValue });
                    break;
                case UIInputType.JSONObject:
                    recipeInput = AddStringParam(new List<dynamic> { defaultValue });
                    break;
                default:
                    // A UI type with no case above ends parameter creation with an exception
                    // instead of producing an untyped input.
                    throw new ArgumentException($"{recipeInputInfo.UIInputType.ToString()} is not supported, " +
                        $"please contact Pollination developer.");
            }

            // make it a list if it's not
            if (recipeInputInfo.IsList)
            {
                // List inputs receive the whole list in one solve, and Flatten merges an incoming
                // data tree into a single branch first.
                recipeInput.Access = GH_ParamAccess.list;
                recipeInput.DataMapping = GH_DataMapping.Flatten;
            }
            // Name and nickname both take the recipe input name, and MutableNickName set to false
            // below keeps the nickname from being edited.
            recipeInput.Name = recipeInputInfo.Name;
            recipeInput.NickName = recipeInputInfo.Name;
            // Optional is the inverse of Required, so only required recipe inputs make the
            // component complain when they have no data.
            recipeInput.Optional = !recipeInputInfo.Required;
            recipeInput.Description = recipeInputInfo.FullDescription;

            recipeInput.MutableNickName = false;

            return recipeInput;
        }
    }
}
