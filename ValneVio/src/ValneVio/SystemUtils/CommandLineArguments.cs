using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using System.Collections;

namespace ValneVio.SystemUtils
{
    /// <summary>
    /// Parses and stores command line arguments.
    /// </summary>
    public class CommandLineArguments
    {
        /// <summary>
        /// The non-option value last detected when adding arguments. 
        /// </summary>
        private string mCurrentArgument = null;

        /// <summary>
        /// Expose the arguments collections as Read-Only.
        /// </summary>
        private readonly Dictionary<string, System.Collections.ObjectModel.Collection<string>> mArguments = null;

        public CommandLineArguments(IEnumerable<string> arguments)
        {
            mArguments = new Dictionary<string, System.Collections.ObjectModel.Collection<string>>();

            // Splits off a leading -, --, or /, then at most one = or :; with a count of 3,
            // "--a=b:c" gives "", "a", "b:c".
            Regex splitter = new Regex(@"^-{1,2}|^/|=|:", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            string[] parts;

            foreach (string argument in arguments)
            {
                // Look for new parameters (-,/ or --) and a possible enclosed value (=,:)
                parts = splitter.Split(argument, 3);

                // Without a leading -, -- or /, the whole argument is a value.
                if (parts[0].Length > 0)
                    parts = new string[] { argument };

                // One part is a bare value, two is a flag, three is a flag with an attached value.
                switch (parts.Length)
                {
                    // Found a value (for the last parameter found (space seperator))
                    case 1:
                        ParseValue(parts[0]);
                        break;

                    // Found just a parameter
                    case 2:
                        // The last parameter is still waiting. With no value, set it to true.
                        ParseCurrent();

                        // Current is Argument
                        mCurrentArgument = parts[1];
                        break;

                    case 3:
                        // The last parameter is still waiting. With no value, set it to true.
                        ParseCurrent();

                        // Extract value
                        string val = RemoveMatchingQuotes(parts[2]);

                        // Split multiple values
                        string[] param_values = val.Split(new char[] { ',' });

                        // Current is Argument
                        ParseValues(parts[1], param_values);
                        break;
                }
            }

            // In case a parameter is still waiting
            ParseCurrent();
        }
        public static string[] SplitCommandLine(string commandLine)
        {
            int i;
            StringBuilder str = new StringBuilder(commandLine);
            bool quotes = false;
            for (i = 0; i < str.Length; i++)
            {
                if (str[i] == '"')
                    quotes = !quotes;

                // Spaces inside double quotes are kept; spaces outside become separators, and
                // empty entries are dropped.
                if (str[i] == ' ' && !quotes)
                    str[i] = '\n';
            }

            string[] args = str.ToString().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            for (i = 0; i < args.Length; i++)
                args[i] = RemoveMatchingQuotes(args[i]);

            return args;
        }
        /// <summary>
        /// Remove first and last quote.
        /// </summary>
        /// <param name="stringToTrim"></param>
        /// <returns></returns>
        public static string RemoveMatchingQuotes(string stringToTrim)
        {
            int first_quote = stringToTrim.IndexOf('\"');
            int last_quote = stringToTrim.LastIndexOf('\"');

            // Strips quotes from the outside in, in pairs; a single leftover quote stays.
            while (first_quote != last_quote)
            {
                stringToTrim = stringToTrim.Remove(first_quote, 1);
                stringToTrim = stringToTrim.Remove(last_quote - 1, 1);

                first_quote = stringToTrim.IndexOf('\"');
                last_quote = stringToTrim.LastIndexOf('\"');
            }

            return stringToTrim;
        }
        private void ParseValues(string parameter, IEnumerable<string> parameter_values)
        {
            foreach (string param in parameter_values)
            {
                Add(parameter, param);
            }
        }

        /// <summary>
        /// Initializes the specified argument with a single parameter.
        /// </summary>
        private void ParseCurrent()
        {
            if (mCurrentArgument == null)
                return;

            // A flag with no value becomes "true"; AddSingle throws if the name is already
            // present.
            AddSingle(mCurrentArgument, @"true");

            mCurrentArgument = null;
        }

        /// <summary>
        /// adds argument and value which follows
        /// </summary>
        /// <param name="value"></param>
        private void ParseValue(string value)
        {
            // A bare value with no pending flag is dropped.
            if (mCurrentArgument == null)
                return;

            value = RemoveMatchingQuotes(value);

            Add(mCurrentArgument, value);

            mCurrentArgument = null;
        }

        /// <summary>
        /// Number of Parameters
        /// </summary>
        public int Count
        {
            get
            {
                return mArguments.Count;
            }
        }

        /// <summary>
        /// Add 
        /// </summary>
        /// <param name="argument"></param>
        /// <param name="value"></param>
        public void Add(string argument, string value)
        {
            if (!mArguments.ContainsKey(argument))
                mArguments.Add(argument, new Collection<string>());

            mArguments[argument].Add(value);
        }

        public void AddSingle(string argument, string value)
        {
            if (!mArguments.ContainsKey(argument))
                mArguments.Add(argument, new Collection<string>());
            else
                throw new ArgumentException(string.Format("Argument \"{0}\" can be set only once", argument));

            mArguments[argument].Add(value);
        }

        public void Remove(string argument)
        {
            if (mArguments.ContainsKey(argument))
                mArguments.Remove(argument);
        }

        public bool IsTrue(string argument)
        {
            CheckUniqueness(argument);

            Collection<string> value = this[argument];

            // A missing argument gives false; only the first value is compared, ignoring case.
            return value != null && value[0].Equals(@"true", StringComparison.OrdinalIgnoreCase);
        }

        private void CheckUniqueness(string argument)
        {
            if (this[argument] != null && this[argument].Count > 1)
                throw new System.ArgumentException(string.Format("Only one \"{0}\" argument is possible; if you want more multiple arguments can be used (\",\" seperator)", argument));
        }

        public string Single(string argument)
        {
            CheckUniqueness(argument);

            // A value equal to "true" returns null, just like an absent flag.
            if (this[argument] != null && IsTrue(argument) == false)
                return this[argument][0];

            return null;
        }

        public bool Exists(string argument)
        {
            return this[argument] != null && this[argument].Count > 0;
        }

        /// <summary>
        /// Retrieve a parameter value if it exists (overriding C# indexer property).
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public Collection<string> this[string parameter]
        {
            get
            {
                if (!mArguments.ContainsKey(parameter))
                    return null;

                return mArguments[parameter];
            }
        }
    }
}
