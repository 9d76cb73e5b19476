// Stand-in for Unity Localization's SmartFormat: placeholders {0} / {0:format} / {name} filled from the arguments (no formatter extensions), and its TimeSpan utility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine.Localization.SmartFormat
{
    public static class Smart
    {
        private static readonly Regex Placeholder = new Regex(@"\{([^{}:]+)(?::([^{}]*))?\}");

        public static string Format(string format, params object[] args) => Format(format, (IList<object>)args);

        /// <summary>
        /// Fills {index} from the argument at that index, and {name} from a dictionary argument's entry or an
        /// argument's property or field of that name; a placeholder with no value is left as written.
        /// </summary>
        internal static string Format(string format, IList<object> args)
        {
            if (format == null || args == null || args.Count == 0) return format;
            return Placeholder.Replace(format, match =>
            {
                string selector = match.Groups[1].Value.Trim();
                if (!TryResolve(selector, args, out object value)) return match.Value;
                if (value is PersistentVariables.IVariable variable) value = variable.GetSourceValue();
                string spec = match.Groups[2].Success ? match.Groups[2].Value : null;
                return spec != null && value is IFormattable formattable
                    ? formattable.ToString(spec, CultureInfo.CurrentCulture)
                    : Convert.ToString(value, CultureInfo.CurrentCulture);
            });
        }

        private static bool TryResolve(string selector, IList<object> args, out object value)
        {
            value = null;
            if (int.TryParse(selector, NumberStyles.None, CultureInfo.InvariantCulture, out int index))
            {
                if (index >= args.Count) return false;
                value = args[index];
                return true;
            }
            foreach (object arg in args)
            {
                switch (arg)
                {
                    case null:
                        continue;
                    case IDictionary<string, object> named when named.TryGetValue(selector, out value):
                        return true;
                    case IDictionary dictionary when dictionary.Contains(selector):
                        value = dictionary[selector];
                        return true;
                }
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
                PropertyInfo property = arg.GetType().GetProperty(selector, flags);
                if (property != null && property.GetIndexParameters().Length == 0) { value = property.GetValue(arg); return true; }
                FieldInfo field = arg.GetType().GetField(selector, flags);
                if (field != null) { value = field.GetValue(arg); return true; }
            }
            return false;
        }
    }
}

namespace UnityEngine.Localization.SmartFormat.Utilities
{
    public static class TimeSpanUtility
    {
        /// <summary>Rounds to the nearest multiple of the interval (in ticks).</summary>
        public static TimeSpan Round(this TimeSpan fromTime, long intervalTicks)
        {
            if (intervalTicks <= 0) return fromTime;
            return TimeSpan.FromTicks((long)Math.Round(fromTime.Ticks / (double)intervalTicks, MidpointRounding.AwayFromZero) * intervalTicks);
        }
    }
}

namespace UnityEngine.Localization.SmartFormat.Core.Parsing
{
    /// <summary>Raised by SmartFormat's parser on a malformed format.</summary>
    public class ParsingErrors : Exception
    {
        public ParsingErrors(string message) : base(message) { }
    }
}

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    public interface IVariable
    {
        object GetSourceValue();
    }

    /// <summary>A value a localized string reads through a placeholder.</summary>
    [Serializable]
    public class Variable<T> : IVariable
    {
        public T Value { get; set; }

        public object GetSourceValue() => Value;
    }

    [Serializable] public class StringVariable : Variable<string> { }
    [Serializable] public class IntVariable : Variable<int> { }
}
