/*
 * Scans the argument array once and sets three static properties that Program reads after this
 * call: a debug flag, a three-letter language code and a product name. When several arguments
 * match the same pattern, the later one overwrites the earlier.
 */
using System;
using System.Text.RegularExpressions;
using FSLogging;

namespace IxvaDor
{
    internal static class CommandLine
    {
        public static bool Debug { get; set; }

        public static string Language { get; set; }

        public static string ParentProduct { get; set; }

        public static bool Parse(string[] args)
        {
            try
            {
                var debugRegex = new Regex("[/-]debug", RegexOptions.IgnoreCase);
                // None of the patterns is anchored, so a match may sit anywhere in an argument.
                // For example, "/language:english" sets Language to "eng", because only three
                // letters are captured.
                var languageRegex = new Regex("[/-]language:([a-zA-Z]{3})", RegexOptions.IgnoreCase);
                var parentProductRegex = new Regex("[/-]product:([a-zA-Z]+)", RegexOptions.IgnoreCase);

                foreach (string argument in args)
                {
                    if (debugRegex.Match(argument).Success)
                    {
                        Debug = true;
                        continue;
                    }

                    Match match;
                    if ((match = languageRegex.Match(argument)).Success)
                        Language = match.Groups[1].Value;
                    else if ((match = parentProductRegex.Match(argument)).Success)
                        ParentProduct = match.Groups[1].Value;
                }

            }
            catch (Exception e)
            {
                // On any exception, the properties keep whatever was set before it, and false is
                // returned.
                FSLogging.Logging.FSLogError(Logger.General, "Unable to parse command line arguments. \n {0}", e);
                return false;
            }

            return true;
        }
    }
}
