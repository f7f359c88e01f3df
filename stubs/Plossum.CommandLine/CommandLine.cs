// A small stand-in for the Plossum CommandLine library, which no package registry serves.
// It holds only the members that UpdateDotNetConfig calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Plossum.CommandLine
{
    /// <summary>
    /// Names the application and its copyright for the header.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandLineManagerAttribute : Attribute
    {
        public string ApplicationName { get; set; }
        public string Copyright { get; set; }
    }

    /// <summary>
    /// Makes a public property or field an option named after the member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class CommandLineOptionAttribute : Attribute
    {
        public string Description { get; set; }
        public int MinOccurs { get; set; }
    }

    /// <summary>
    /// Thrown by an option's setter when its value is not valid.
    /// </summary>
    public class InvalidOptionValueException : Exception
    {
        public InvalidOptionValueException(string message, bool includeDefaultMessage)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Sets the options of an object from the program's command line.
    /// </summary>
    public class CommandLineParser
    {
        internal object Options;
        internal List<string> Errors = new List<string>();

        public CommandLineParser(object options)
        {
            Options = options;
            UsageInfo = new UsageInfo(this);
        }

        public UsageInfo UsageInfo { get; private set; }

        public bool HasErrors
        {
            get { return Errors.Count > 0; }
        }

        /// <summary>
        /// Members marked with CommandLineOptionAttribute, with their attribute.
        /// </summary>
        internal Dictionary<MemberInfo, CommandLineOptionAttribute> GetOptions()
        {
            Dictionary<MemberInfo, CommandLineOptionAttribute> result = new Dictionary<MemberInfo, CommandLineOptionAttribute>();
            foreach (MemberInfo member in Options.GetType().GetMembers())
            {
                CommandLineOptionAttribute attribute = (CommandLineOptionAttribute)Attribute.GetCustomAttribute(member, typeof(CommandLineOptionAttribute));
                if (attribute != null)
                    result.Add(member, attribute);
            }
            return result;
        }

        /// <summary>
        /// Reads the program's own command line and sets the options.
        /// </summary>
        public void Parse()
        {
            string[] args = Environment.GetCommandLineArgs();
            Dictionary<MemberInfo, CommandLineOptionAttribute> all = GetOptions();
            List<MemberInfo> given = new List<MemberInfo>();

            for (int i = 1; i < args.Length; i++)
            {
                string name = args[i].TrimStart('-', '/');
                string value = null;
                int colon = name.IndexOf(':');
                if (colon >= 0)
                {
                    value = name.Substring(colon + 1);
                    name = name.Substring(0, colon);
                }

                MemberInfo member = null;
                foreach (MemberInfo candidate in all.Keys)
                {
                    if (string.Equals(candidate.Name, name, StringComparison.OrdinalIgnoreCase))
                        member = candidate;
                }
                if (member == null)
                {
                    Errors.Add("Unknown option '" + args[i] + "'.");
                    continue;
                }

                given.Add(member);
                PropertyInfo property = member as PropertyInfo;
                Type type = property != null ? property.PropertyType : ((FieldInfo)member).FieldType;
                if (type == typeof(bool))
                {
                    SetValue(member, true);
                    continue;
                }
                if (value == null)
                {
                    if (i + 1 == args.Length)
                    {
                        Errors.Add("Missing value for option '" + name + "'.");
                        continue;
                    }
                    value = args[++i];
                }
                SetValue(member, value);
            }

            foreach (KeyValuePair<MemberInfo, CommandLineOptionAttribute> option in all)
            {
                if (!given.Contains(option.Key) && option.Value.MinOccurs > 0)
                    Errors.Add("Missing required option '" + option.Key.Name.ToLower() + "'.");
            }
        }

        private void SetValue(MemberInfo member, object value)
        {
            try
            {
                if (member is PropertyInfo)
                    ((PropertyInfo)member).SetValue(Options, value, null);
                else
                    ((FieldInfo)member).SetValue(Options, value);
            }
            catch (TargetInvocationException e)
            {
                if (!(e.InnerException is InvalidOptionValueException))
                    throw;
                Errors.Add(e.InnerException.Message);
            }
        }
    }

    /// <summary>
    /// Formats the header, the options and the errors of a parser.
    /// </summary>
    public class UsageInfo
    {
        private CommandLineParser parser;

        internal UsageInfo(CommandLineParser parser)
        {
            this.parser = parser;
        }

        public string GetHeaderAsString(int width)
        {
            CommandLineManagerAttribute manager = (CommandLineManagerAttribute)Attribute.GetCustomAttribute(parser.Options.GetType(), typeof(CommandLineManagerAttribute));
            return Wrap(manager.ApplicationName + "\n" + manager.Copyright, width);
        }

        public string GetOptionsAsString(int width)
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<MemberInfo, CommandLineOptionAttribute> option in parser.GetOptions())
                text.Append("-" + option.Key.Name.ToLower() + "\t" + option.Value.Description + "\n");
            return Wrap(text.ToString(), width);
        }

        public string GetErrorsAsString(int width)
        {
            return Wrap("Errors:\n" + string.Join("\n", parser.Errors.ToArray()), width);
        }

        /// <summary>
        /// Breaks each line between words so that none is longer than width.
        /// </summary>
        private static string Wrap(string text, int width)
        {
            StringBuilder result = new StringBuilder();
            foreach (string line in text.Split('\n'))
            {
                string current = "";
                foreach (string word in line.Split(' '))
                {
                    if (current.Length > 0 && current.Length + 1 + word.Length > width)
                    {
                        result.Append(current + "\n");
                        current = word;
                    }
                    else
                        current = current.Length == 0 ? word : current + " " + word;
                }
                result.Append(current + "\n");
            }
            return result.ToString();
        }
    }
}
