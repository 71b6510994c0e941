using System;
using System.Collections.Generic;

namespace talnenia.Common
{
    /// <summary>
    /// Reads switches given as -name or /name, case-insensitively, each with the value that follows
    /// it unless that is another switch.
    /// </summary>
    public class CommandLine
    {
        public class Parameter
        {
            public string Name { get; set; }
            public string Value { get; set; }
            public bool IsSpecified { get; set; }
        }

        private Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>(StringComparer.OrdinalIgnoreCase);

        public string[] Args { get; private set; } = new string[0];

        public void AddParameter(string name, string defaultValue, string shortName, string description)
        {
            parameters[name] = new Parameter { Name = name, Value = defaultValue };
        }

        /// <summary>
        /// A registered switch is returned whether given or not; a switch that was not registered is
        /// returned only when given, and null otherwise.
        /// </summary>
        public Parameter GetParameter(string name)
        {
            Parameter parameter;
            return parameters.TryGetValue(name, out parameter) ? parameter : null;
        }

        public bool Validate(string[] args)
        {
            Args = args ?? new string[0];
            for (int i = 0; i < Args.Length; i++)
            {
                if (!IsSwitch(Args[i]))
                    continue;

                string name = Args[i].Substring(1);
                Parameter parameter = GetParameter(name);
                if (parameter == null)
                {
                    parameter = new Parameter { Name = name };
                    parameters[name] = parameter;
                }
                parameter.IsSpecified = true;
                if (i + 1 < Args.Length && !IsSwitch(Args[i + 1]))
                {
                    parameter.Value = Args[++i];
                }
            }
            return true;
        }

        private static bool IsSwitch(string arg)
        {
            return arg.Length > 1 && (arg[0] == '-' || arg[0] == '/');
        }
    }
}
