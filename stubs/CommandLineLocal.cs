// Stand-in for the vendored command-line parser that the tools' options are written against
// (Option(char, string) with DefaultValue and HelpText). Only what the options and the start call
// is here: the attribute, the parse into an option object, and the usage lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace CommandLineLocal
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OptionAttribute : Attribute
    {
        public OptionAttribute(char shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public OptionAttribute(string longName)
        {
            LongName = longName;
        }

        public char ShortName { get; }
        public string LongName { get; }
        public object DefaultValue { get; set; }
        public string HelpText { get; set; }
    }

    public static class Parser
    {
        /// <summary>
        /// Sets every option to its DefaultValue, then reads "-x value" and "--long value"; a bool
        /// option is a flag with no value. Fails on an unknown option or a missing or bad value.
        /// </summary>
        public static bool ParseArguments(string[] args, object options)
        {
            var all = Options(options);
            foreach (var (property, option) in all)
            {
                property.SetValue(options, option.DefaultValue);
            }

            for (int i = 0; i < args.Length; i++)
            {
                var (property, _) = all.FirstOrDefault(o => args[i] == "-" + o.Option.ShortName || args[i] == "--" + o.Option.LongName);
                if (property == null)
                {
                    return false;
                }
                if (property.PropertyType == typeof(bool))
                {
                    property.SetValue(options, true);
                    continue;
                }
                if (++i == args.Length)
                {
                    return false;
                }
                try
                {
                    property.SetValue(options, Convert.ChangeType(args[i], property.PropertyType, CultureInfo.InvariantCulture));
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>One line for each option: its flags and its HelpText.</summary>
        public static IEnumerable<string> Usage(object options)
        {
            return Options(options).Select(o => string.Format("  {0}--{1}\t{2}",
                o.Option.ShortName == '\0' ? "" : "-" + o.Option.ShortName + ", ", o.Option.LongName, o.Option.HelpText));
        }

        private static List<(PropertyInfo Property, OptionAttribute Option)> Options(object options)
        {
            return options.GetType().GetProperties()
                .Select(p => (p, p.GetCustomAttribute<OptionAttribute>()))
                .Where(o => o.Item2 != null).ToList();
        }
    }
}
