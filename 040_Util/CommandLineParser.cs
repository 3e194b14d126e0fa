using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace WELTETIX.Misc.Util
{
    /// <summary>
    /// Reads options of the forms -name, /name, --name, -name=value, -name:value (quotes around the value are removed).
    /// Other arguments (file names, the program path) are not options. @file names a response file whose
    /// whitespace-separated (quotable) arguments ExpandResponseFiles puts in its place. Option names are case-insensitive.
    /// </summary>
    public class CommandLineParser
    {
        private static readonly Regex s_Option = new Regex(@"^(?:--?|/)([\w.?-]+)(?:[=:](.*))?$", RegexOptions.Singleline);
        private List<string> m_Args;

        public CommandLineParser(string[] args) { m_Args = new List<string>(args ?? new string[0]); }

        public void ExpandResponseFiles()
        {
            var result = new List<string>();
            foreach (string arg in m_Args)
            {
                if (arg.Length > 1 && arg[0] == '@' && File.Exists(arg.Substring(1)))
                    result.AddRange(Split(File.ReadAllText(arg.Substring(1))));
                else
                    result.Add(arg);
            }
            m_Args = result;
        }

        /// <summary>The distinct option names, lower case, in order of appearance.</summary>
        public string[] GetOptionNames()
        {
            var names = new List<string>();
            foreach (var o in Options())
                if (!names.Contains(o.Key)) names.Add(o.Key);
            return names.ToArray();
        }

        /// <summary>One entry per occurrence of the option; "" where it has no value.</summary>
        public string[] GetOptionValues(string name)
        {
            var values = new List<string>();
            foreach (var o in Options())
                if (o.Key == name.ToLowerInvariant()) values.Add(o.Value);
            return values.ToArray();
        }

        /// <returns>The first value of the option, "" when it has none, null when it is absent.</returns>
        public string GetOptionValue(string name)
        {
            string[] values = GetOptionValues(name);
            return values.Length > 0 ? values[0] : null;
        }

        private IEnumerable<KeyValuePair<string, string>> Options()
        {
            foreach (string arg in m_Args)
            {
                Match m = s_Option.Match(arg);
                if (!m.Success) continue;
                string value = m.Groups[2].Value;
                if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"') value = value.Substring(1, value.Length - 2);
                yield return new KeyValuePair<string, string>(m.Groups[1].Value.ToLowerInvariant(), value);
            }
        }

        private static IEnumerable<string> Split(string text)
        {
            var sb = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in text)
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted) { if (any) yield return sb.ToString(); sb.Length = 0; any = false; }
                else { sb.Append(c); any = true; }
            }
            if (any) yield return sb.ToString();
        }
    }
}
