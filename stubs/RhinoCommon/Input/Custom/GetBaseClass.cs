// Stand-in for RhinoCommon (the CAD host's API): the common part of the command line getters – prompt, options and
// results – answered from the running script. Plain replacement, see README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Input
{
    /// <summary>What a getter got.</summary>
    public enum GetResult
    {
        /// <summary>Nothing happened yet.</summary>
        NoResult = 0,
        /// <summary>The user cancelled.</summary>
        Cancel = 1,
        /// <summary>The user pressed Enter without input.</summary>
        Nothing = 2,
        /// <summary>An option was chosen.</summary>
        Option = 3,
        /// <summary>The user asked to undo the last input.</summary>
        Undo = 6,
        /// <summary>A point was entered.</summary>
        Point = 8,
        /// <summary>Objects were picked.</summary>
        Object = 12,
    }
}

namespace Rhino.Input.Custom
{
    /// <summary>An option chosen on the command line.</summary>
    public class CommandLineOption
    {
        internal CommandLineOption(int index)
        {
            Index = index;
        }

        /// <summary>Index returned when the option was added.</summary>
        public int Index { get; }
    }

    /// <summary>An on/off option.</summary>
    public class OptionToggle
    {
        /// <summary>Creates the option with the names of its two values.</summary>
        public OptionToggle(bool initialValue, string offValue, string onValue)
        {
            CurrentValue = initialValue;
            OffValue = offValue;
            OnValue = onValue;
        }

        /// <summary>The current value.</summary>
        public bool CurrentValue { get; set; }

        internal string OffValue { get; }

        internal string OnValue { get; }
    }

    /// <summary>A number option, optionally limited.</summary>
    public class OptionDouble
    {
        /// <summary>Creates an unlimited option.</summary>
        public OptionDouble(double initialValue) : this(initialValue, double.MinValue, double.MaxValue)
        {
        }

        /// <summary>Creates an option with a lower (or upper) limit.</summary>
        public OptionDouble(double initialValue, bool setLowerLimit, double limit)
            : this(initialValue, setLowerLimit ? limit : double.MinValue, setLowerLimit ? double.MaxValue : limit)
        {
        }

        /// <summary>Creates an option with both limits.</summary>
        public OptionDouble(double initialValue, double lowerLimit, double upperLimit)
        {
            CurrentValue = initialValue;
            Lower = lowerLimit;
            Upper = upperLimit;
        }

        /// <summary>The current value.</summary>
        public double CurrentValue { get; set; }

        internal double Lower { get; }

        internal double Upper { get; }
    }

    /// <summary>An integer option, optionally limited.</summary>
    public class OptionInteger
    {
        /// <summary>Creates an option with a lower (or upper) limit.</summary>
        public OptionInteger(int initialValue, bool setLowerLimit, int limit)
        {
            CurrentValue = initialValue;
            Lower = setLowerLimit ? limit : int.MinValue;
            Upper = setLowerLimit ? int.MaxValue : limit;
        }

        /// <summary>The current value.</summary>
        public int CurrentValue { get; set; }

        internal int Lower { get; }

        internal int Upper { get; }
    }

    /// <summary>Base of the command line getters: prompt, options, results.</summary>
    public abstract class GetBaseClass : IDisposable
    {
        private readonly List<Entry> _options = new List<Entry>();
        private string _prompt = string.Empty;
        private bool _acceptNothing;
        private bool _acceptUndo;
        private GetResult _result = GetResult.NoResult;
        private Entry _option;

        /// <summary>Sets the prompt.</summary>
        public void SetCommandPrompt(string prompt) => _prompt = prompt ?? string.Empty;

        /// <summary>Allows Enter without input (GetResult.Nothing instead of Cancel).</summary>
        public void AcceptNothing(bool enable) => _acceptNothing = enable;

        /// <summary>Allows "Undo" as an answer.</summary>
        public void AcceptUndo(bool enable) => _acceptUndo = enable;

        /// <summary>Adds a plain option; returns its index.</summary>
        public int AddOption(string englishName) => Add(new Entry { Name = englishName });

        /// <summary>Adds an on/off option; returns its index.</summary>
        public int AddOptionToggle(string englishName, ref OptionToggle toggleValue) => Add(new Entry { Name = englishName, Toggle = toggleValue });

        /// <summary>Adds a number option; returns its index.</summary>
        public int AddOptionDouble(string englishName, ref OptionDouble numberValue) => Add(new Entry { Name = englishName, Double = numberValue });

        /// <summary>Adds an integer option; returns its index.</summary>
        public int AddOptionInteger(string englishName, ref OptionInteger intValue) => Add(new Entry { Name = englishName, Integer = intValue });

        /// <summary>Adds an option listing the values of an enum; returns its index.</summary>
        public int AddOptionEnumList<T>(string englishName, T defaultValue) where T : struct, IConvertible
        {
            var names = Enum.GetNames(typeof(T));
            return Add(new Entry { Name = englishName, Values = names, ValueIndex = Array.IndexOf(names, defaultValue.ToString()) });
        }

        /// <summary>Removes every option.</summary>
        public void ClearCommandOptions() => _options.Clear();

        /// <summary>The option chosen last, or null.</summary>
        public CommandLineOption Option() => _option == null ? null : new CommandLineOption(_option.Index);

        /// <summary>Index of the option chosen last, or -1.</summary>
        public int OptionIndex() => _option?.Index ?? -1;

        /// <summary>The enum value chosen with the last list option.</summary>
        public T GetSelectedEnumValue<T>() where T : struct, IConvertible =>
            _option?.Values != null && _option.ValueIndex >= 0 ? (T)Enum.Parse(typeof(T), _option.Values[_option.ValueIndex]) : default;

        /// <summary>What the last get returned.</summary>
        public GetResult Result() => _result;

        /// <summary>The last result as a command result.</summary>
        public Commands.Result CommandResult()
        {
            switch (_result)
            {
                case GetResult.Cancel:
                    return Commands.Result.Cancel;
                case GetResult.Nothing:
                    return Commands.Result.Nothing;
                case GetResult.NoResult:
                    return Commands.Result.Failure;
                default:
                    return Commands.Result.Success;
            }
        }

        /// <summary>The point entered.</summary>
        public Point3d Point() => PointResult;

        /// <summary>Ends the get.</summary>
        public void Dispose() => OnDispose();

        internal Point3d PointResult { get; set; }

        internal virtual void OnDispose()
        {
        }

        /// <summary>
        /// Reads answers until one is understood: Enter, "Escape", "Undo" (when accepted) and option names are handled
        /// here, any other answer is passed to <paramref name="answer"/> (null: not understood; NoResult: understood, read
        /// the next one).
        /// </summary>
        internal GetResult Ask(Func<string, GetResult?> answer, Func<GetResult?> enter = null)
        {
            while (true)
            {
                var token = CommandLine.Next(PromptText());
                if (token == null)
                {
                    return _result = enter?.Invoke() ?? (_acceptNothing ? GetResult.Nothing : GetResult.Cancel);
                }
                if (CommandLine.IsWord(token, "Escape"))
                {
                    RhinoApp.RaiseEscapeKeyPressed();
                    return _result = GetResult.Cancel;
                }
                if (_acceptUndo && CommandLine.IsWord(token, "Undo"))
                {
                    return _result = GetResult.Undo;
                }
                if (TryOption(token))
                {
                    return _result = GetResult.Option;
                }
                var understood = answer(token);
                if (understood == null)
                {
                    RhinoApp.WriteLine($"Unknown command option \"{token}\".");
                }
                else if (understood != GetResult.NoResult)
                {
                    return _result = understood.Value;
                }
            }
        }

        internal GetResult SetResult(GetResult result) => _result = result;

        internal static bool TryParseNumber(string text, out double value) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        private int Add(Entry entry)
        {
            entry.Index = _options.Count + 1;
            _options.Add(entry);
            return entry.Index;
        }

        private string PromptText()
        {
            if (_options.Count == 0)
            {
                return _prompt;
            }
            return $"{_prompt} ( {string.Join(" ", _options.Select(o => o.Display()))} )";
        }

        private bool TryOption(string token)
        {
            var eq = token.IndexOf('=');
            var name = (eq > 0 ? token.Substring(0, eq) : token).TrimStart('_');
            var entry = _options.FirstOrDefault(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                return false;
            }
            var value = eq > 0 ? token.Substring(eq + 1) : null;
            if (value == null && entry.HasValue && entry.Accepts(CommandLine.Peek()))
            {
                value = CommandLine.Next(entry.Display());
            }
            if (!entry.Apply(value))
            {
                RhinoApp.WriteLine($"Invalid value \"{value}\" for {entry.Name}.");
            }
            _option = entry;
            return true;
        }

        private class Entry
        {
            public int Index;
            public string Name;
            public OptionToggle Toggle;
            public OptionDouble Double;
            public OptionInteger Integer;
            public string[] Values;
            public int ValueIndex = -1;

            public bool HasValue => Toggle != null || Double != null || Integer != null || Values != null;

            public string Display()
            {
                if (Toggle != null)
                {
                    return $"{Name}={(Toggle.CurrentValue ? Toggle.OnValue : Toggle.OffValue)}";
                }
                if (Double != null)
                {
                    return $"{Name}={Double.CurrentValue.ToString(CultureInfo.InvariantCulture)}";
                }
                if (Integer != null)
                {
                    return $"{Name}={Integer.CurrentValue}";
                }
                return Values != null && ValueIndex >= 0 ? $"{Name}={Values[ValueIndex]}" : Name;
            }

            public bool Accepts(string value) => value != null && Apply(value, false);

            public bool Apply(string value) => Apply(value, true);

            private bool Apply(string value, bool set)
            {
                if (Toggle != null)
                {
                    bool? on = value == null ? !Toggle.CurrentValue
                        : Is(value, Toggle.OnValue, "true", "on", "yes") ? true
                        : Is(value, Toggle.OffValue, "false", "off", "no") ? false : (bool?)null;
                    if (on != null && set)
                    {
                        Toggle.CurrentValue = on.Value;
                    }
                    return on != null;
                }
                if (Double != null)
                {
                    var ok = TryParseNumber(value, out var d) && d >= Double.Lower && d <= Double.Upper;
                    if (ok && set)
                    {
                        Double.CurrentValue = d;
                    }
                    return ok || value == null;
                }
                if (Integer != null)
                {
                    var ok = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) && i >= Integer.Lower && i <= Integer.Upper;
                    if (ok && set)
                    {
                        Integer.CurrentValue = i;
                    }
                    return ok || value == null;
                }
                if (Values != null)
                {
                    var index = value == null ? ValueIndex : Array.FindIndex(Values, v => Is(value, v));
                    if (index >= 0 && set)
                    {
                        ValueIndex = index;
                    }
                    return index >= 0;
                }
                return true;
            }

            private static bool Is(string value, params string[] names) =>
                names.Any(n => n != null && string.Equals(value.TrimStart('_'), n, StringComparison.OrdinalIgnoreCase));
        }
    }
}
