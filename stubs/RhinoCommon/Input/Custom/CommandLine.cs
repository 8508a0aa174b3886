// Stand-in for RhinoCommon (the CAD host's API): the answers of a running script, read by the getters in order,
// and the prompt shown for each on the console. Plain replacement, see README.
using System;
using System.Collections.Generic;

namespace Rhino.Input.Custom
{
    /// <summary>The queue of answers of the running script (one per nested script).</summary>
    internal static class CommandLine
    {
        private static readonly Stack<Queue<string>> s_answers = new Stack<Queue<string>>();

        internal static void Push(IEnumerable<string> tokens) => s_answers.Push(new Queue<string>(tokens));

        /// <summary>Ends the script's answers; returns those no prompt took.</summary>
        internal static List<string> Pop() => new List<string>(s_answers.Pop());

        /// <summary>Command or option name without its leading '_' or '-'.</summary>
        internal static string Clean(string token) => token?.TrimStart('_', '-');

        /// <summary>Shows the prompt and reads the next answer; null is Enter (also "_Enter" or no answer left).</summary>
        internal static string Next(string prompt)
        {
            var answer = Peek();
            if (answer != null)
            {
                s_answers.Peek().Dequeue();
            }
            Console.WriteLine($"{prompt}: {answer}");
            return IsWord(answer, "Enter") ? null : answer;
        }

        /// <summary>The next answer without taking it, or null.</summary>
        internal static string Peek() => s_answers.Count > 0 && s_answers.Peek().Count > 0 ? s_answers.Peek().Peek() : null;

        /// <summary>Takes the next answer without showing a prompt.</summary>
        internal static void Skip()
        {
            if (Peek() != null)
            {
                s_answers.Peek().Dequeue();
            }
        }

        /// <summary>True when the answer is the word (case-insensitive, a leading '_' allowed).</summary>
        internal static bool IsWord(string answer, string word) =>
            answer != null && string.Equals(answer.TrimStart('_'), word, StringComparison.OrdinalIgnoreCase);
    }
}
