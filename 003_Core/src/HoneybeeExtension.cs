/*
 * Reads and writes entries in the UserData of Honeybee schema objects. Whatever form UserData
 * holds (a dictionary, a JSON string or a JObject) is normalised into a string-keyed dictionary.
 * The layer helpers use this to keep a Rhino object's layer name under the "__layer__" key.
 */
using HoneybeeSchema;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;
using UnitsNet.Units;

namespace Core
{
    public static class HoneybeeExtension
    {
        public static string TryGetLayerFromUserData(this IDdBaseModel obj)
        {
            var userData = ToDictionary(obj.UserData);
            // Returns an empty string when the key is absent; unlike GetUserData, the converted
            // dictionary is not written back.
            return userData.TryGetValue(
                "__layer__", out object layerName) ? layerName.ToString() : string.Empty;
        }

        public static void AddLayerNameToUserData(
            this Rhino.DocObjects.RhinoObject obj, IDdBaseModel hbObj)
        {
            string layerName = obj.GetLayerName();
            hbObj.AddUserData("__layer__", layerName);
        }

        public static Dictionary<string, object> GetUserData(this IDdBaseModel obj)
        {
            // Storing the converted dictionary back on the object means later AddUserData calls
            // change the object's own UserData rather than a throwaway copy.
            var newUserData = ToDictionary(obj.UserData);
            obj.UserData = newUserData;
            return newUserData;
        }

        public static void AddUserData(
            this IDdBaseModel obj, string key, object vaule)
        {
            if (obj == null || vaule == null || key == null)
                return;
            var userData = GetUserData(obj);
            userData.TryAddUpdate(key, vaule);
        }
        /// <summary>
        /// An existing dictionary is returned as the same instance. A string must hold a JSON
        /// object, or JObject.Parse throws. Any other value, including null, yields an empty
        /// dictionary. Values come out as JToken instances.
        /// </summary>
        public static Dictionary<string, object> ToDictionary(object userData)
        {
            if (userData is Dictionary<string, object> dict)
                return dict;

            var newUserData = new Dictionary<string, object>();

            JObject userDataToJObject = null;
            if (userData is string str)
                userDataToJObject = JObject.Parse(str);
            else if (userData is JObject jobj) userDataToJObject = jobj;

            if (userDataToJObject != null)
            {
                newUserData = userDataToJObject.Children()
                      .OfType<JProperty>()
                      .ToDictionary(b => b.Name, b => (object)b.Value);
            }

            return newUserData;
        }
    }
}
