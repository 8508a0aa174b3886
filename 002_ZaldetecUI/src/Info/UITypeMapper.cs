/*
 * Turns recipe input objects and input alias objects into UIInputType values by looking up their
 * exact runtime type. Array inputs and array aliases are checked first and mapped by their item
 * type through one shared table, so an integer array and a single integer both give Integer. Any
 * type or item type missing from the tables raises an ArgumentException instead of falling back to
 * a default.
 */
using PollinationSDK;
using PollinationSDK.Interface.Io.Inputs;
using System;
using System.Collections.Generic;

namespace Zaldetec.UI.Info
{
    public static class UITypeMapper
    {
        /// <summary>
        /// Lookup is by exact runtime type, so a subclass of any listed input class finds no entry
        /// and makes ToUIType throw.
        /// </summary>
        private static Dictionary<Type, UIInputType> DagInputMapper =
            new Dictionary<Type, UIInputType>
        {
            {typeof(DAGStringInput), UIInputType.String},
            {typeof(DAGIntegerInput), UIInputType.Integer  },
            {typeof(DAGNumberInput), UIInputType.Number},
            {typeof(DAGBooleanInput), UIInputType.Boolean},
            {typeof(DAGFolderInput), UIInputType.Folder },
            {typeof(DAGFileInput), UIInputType.File },
            {typeof(DAGPathInput), UIInputType.Path },
            {typeof(DAGJSONObjectInput), UIInputType.JSONObject },
            {typeof(DAGGenericInput), UIInputType.Generic }
        };

        /// <summary>
        /// Alias counterpart of the input table; the linked alias is the only entry mapped to
        /// Hidden.
        /// </summary>
        private static Dictionary<Type, UIInputType> DagInputAliasMapper =
            new Dictionary<Type, UIInputType>
        {
            {typeof(DAGStringInputAlias), UIInputType.String},
            {typeof(DAGIntegerInputAlias), UIInputType.Integer  },
            {typeof(DAGNumberInputAlias), UIInputType.Number},
            {typeof(DAGBooleanInputAlias), UIInputType.Boolean},
            {typeof(DAGFolderInputAlias), UIInputType.Folder },
            {typeof(DAGFileInputAlias), UIInputType.File },
            {typeof(DAGPathInputAlias), UIInputType.Path },
            {typeof(DAGJSONObjectInputAlias), UIInputType.JSONObject },
            {typeof(DAGGenericInputAlias), UIInputType.Generic },
            {typeof(DAGLinkedInputAlias), UIInputType.Hidden }
        };

        /// <summary>
        /// Shared by both ToUIType overloads for arrays; only these six item types are accepted, so
        /// File, Folder, Path and Hidden never come from an array.
        /// </summary>
        private static Dictionary<ItemType, UIInputType> ArrayItemTypeMapper =
            new Dictionary<ItemType, UIInputType>
        {
            {ItemType.String, UIInputType.String },
            {ItemType.Integer, UIInputType.Integer },
            {ItemType.Number, UIInputType.Number },
            {ItemType.Boolean, UIInputType.Boolean },
            {ItemType.JSONObject, UIInputType.JSONObject },
            {ItemType.Generic, UIInputType.Generic }
        };
        /// <summary>
        /// Array inputs must be caught before the table lookup, since DAGArrayInput has no key in
        /// DagInputMapper and would otherwise throw.
        /// </summary>
        public static UIInputType ToUIType(this IDag inputDag)
        {

            // Special case for array type (that shares the same DAGArrayInput base type)
            if (inputDag is DAGArrayInput arrayInputDAG)
            {
                if (!ArrayItemTypeMapper.TryGetValue(arrayInputDAG.ItemsType, out UIInputType uiType))
                {
                    // The message names the array input's class, not the item type that failed the
                    // lookup.
                    throw new ArgumentException(arrayInputDAG.GetType().Name
                        + " is not supported, please contact Pollination developer.");
                }
                return uiType;
            }

            if (!DagInputMapper.TryGetValue(inputDag.GetType(), out UIInputType type))
            {
                throw new ArgumentException(inputDag.GetType().Name
                    + " is not supported, please contact Pollination developer.");
            }
            return type;
        }

        /// <summary>
        /// Same two-step rule as the input overload, applied to aliases; the compiler chooses
        /// between the overloads by the argument's static type.
        /// </summary>
        public static UIInputType ToUIType(this IAlias inputAlias)
        {
            // Special case for array type (that shares the same DAGArrayInput base type)
            if (inputAlias is DAGArrayInputAlias arrayInputAlias)
            {
                if (!ArrayItemTypeMapper.TryGetValue(arrayInputAlias.ItemsType, out UIInputType uiType))
                {
                    throw new ArgumentException(arrayInputAlias.GetType().Name
                        + " is not supported, please contact Pollination developer.");
                }
                return uiType;
            }


            if (!DagInputAliasMapper.TryGetValue(inputAlias.GetType(), out UIInputType type))
            {
                throw new ArgumentException(inputAlias.GetType().Name
                    + " is not supported, please contact Pollination developer.");
            }
            return type;
        }



    }
}
