/*
 * Holds user-given run metadata as trimmed key/value strings, rejecting a repeated key, and prints
 * the pairs one "key: value" per line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zaldetec.GH
{
    public class UserInputSet
    {
        public Dictionary<string, string> UserInputs { get; set; }

        public UserInputSet()
        {
            // initate default charactersistics
            UserInputs = new Dictionary<string, string>();
        }

        public void AddUserInput(string key, string value)
        {
            // Both are trimmed before the duplicate check, so " a" and "a " count as the same key;
            // a null key or value throws from Trim.
            key = key.Trim();
            value = value.Trim();
            // make sure the key is not used before
            if (UserInputs.ContainsKey(key))
            {
                throw new ArgumentException(
                    $"Key [{key}] is already used, please use a different name");
            }
            UserInputs.Add(key, value);
        }

        public override string ToString()
        {
            var allInputs = UserInputs.Select(
                e => e.Key + ": " + e.Value);

            // With keys a=1 and b=2 this gives "a: 1\nb: 2"; an empty set gives an empty string.
            return String.Join("\n", allInputs);
        }
    }
}
