// Stand-in for DavidFDev DevConsole's command attribute: marks a static method as a console command.
using System;

namespace DavidFDev.DevConsole
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class DevConsoleCommandAttribute : Attribute
    {
        public string Name { get; }
        public string[] Aliases { get; }
        public string HelpText { get; }
        public string[] ParameterHelpText { get; }

        /// <param name="aliases">Comma-separated alternative names.</param>
        public DevConsoleCommandAttribute(string name, string aliases, string helpText, params string[] parameterHelpText)
        {
            Name = name;
            Aliases = (aliases ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            HelpText = helpText;
            ParameterHelpText = parameterHelpText ?? Array.Empty<string>();
        }
    }
}
