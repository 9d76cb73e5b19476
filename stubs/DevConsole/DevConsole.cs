// Stand-in for DavidFDev DevConsole: logs to the process console, and runs typed command lines against the [DevConsoleCommand] methods.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace DavidFDev.DevConsole
{
    public static class DevConsole
    {
        private sealed class Command
        {
            public DevConsoleCommandAttribute Attribute;
            public MethodInfo Method;
        }

        private static Dictionary<string, Command> commands;
        private static int scannedAssemblyCount;

        public static void Log(object message) => Console.Out.WriteLine(message);

        /// <summary>
        /// Errors go to standard output with an "Error: " prefix here, rather than being shown in
        /// the in-game console window as DevConsole does.
        /// </summary>
        public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);

        /// <summary>
        /// Stand-in only: runs a line as if typed in the console. The first word names a command (name or alias,
        /// any case); the rest are its arguments (quotes group words), converted to the parameters' types.
        /// Returns false when the line names no command or its arguments do not fit.
        /// </summary>
        public static bool RunCommand(string line)
        {
            List<string> words = Split(line ?? "");
            if (words.Count == 0) return false;

            Command command = Find(words[0]);
            if (command == null)
            {
                LogError($"Unknown command: '{words[0]}'.");
                return false;
            }

            ParameterInfo[] parameters = command.Method.GetParameters();
            int given = words.Count - 1;
            int required = parameters.Count(p => !p.IsOptional);
            if (given < required || given > parameters.Length)
            {
                LogError($"Invalid number of arguments. Usage: {Usage(command)}");
                return false;
            }

            var args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                if (i >= given)
                {
                    args[i] = parameters[i].DefaultValue;
                    continue;
                }
                if (!TryConvert(words[i + 1], parameters[i].ParameterType, out args[i]))
                {
                    LogError($"Invalid argument '{words[i + 1]}' for parameter '{parameters[i].Name}' ({parameters[i].ParameterType.Name}). Usage: {Usage(command)}");
                    return false;
                }
            }

            try
            {
                object result = command.Method.Invoke(null, args);
                if (result is Task task)
                    task.ContinueWith(t => LogError(t.Exception?.InnerException?.ToString()), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (TargetInvocationException e)
            {
                LogError($"Command '{command.Attribute.Name}' failed: {e.InnerException}");
            }
            return true;
        }

        private static Command Find(string word)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (commands == null || (!commands.ContainsKey(word) && assemblies.Length != scannedAssemblyCount))
                Scan(assemblies);
            return commands.TryGetValue(word, out Command command) ? command : null;
        }

        private static void Scan(Assembly[] assemblies)
        {
            commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);
            scannedAssemblyCount = assemblies.Length;
            foreach (Assembly assembly in assemblies)
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }

                foreach (Type type in types)
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    DevConsoleCommandAttribute attribute;
                    try { attribute = method.GetCustomAttribute<DevConsoleCommandAttribute>(); }
                    catch (TypeLoadException) { continue; } // another attribute's type does not load (e.g. in a test host's assemblies)
                    if (attribute == null) continue;
                    var command = new Command { Attribute = attribute, Method = method };
                    commands.TryAdd(attribute.Name, command);
                    foreach (string alias in attribute.Aliases) commands.TryAdd(alias, command);
                }
            }
        }

        private static List<string> Split(string line)
        {
            var words = new List<string>();
            var current = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any) words.Add(current.ToString());
                    current.Clear();
                    any = false;
                }
                else
                {
                    current.Append(c);
                    any = true;
                }
            }
            if (any) words.Add(current.ToString());
            return words;
        }

        private static bool TryConvert(string word, Type type, out object value)
        {
            value = null;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string)) { value = word; return true; }
            if (target.IsEnum)
            {
                if (!Enum.TryParse(target, word, true, out object parsed)) return false;
                value = parsed;
                return true;
            }
            if (target == typeof(bool))
            {
                if (bool.TryParse(word, out bool b)) { value = b; return true; }
                if (word == "1" || word == "0") { value = word == "1"; return true; }
                return false;
            }
            try
            {
                value = Convert.ChangeType(word, target, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return false;
            }
        }

        private static string Usage(Command command)
        {
            var parts = new List<string> { command.Attribute.Name };
            foreach (ParameterInfo p in command.Method.GetParameters())
                parts.Add(p.IsOptional ? $"[{p.Name}]" : $"<{p.Name}>");
            return string.Join(" ", parts);
        }
    }
}
