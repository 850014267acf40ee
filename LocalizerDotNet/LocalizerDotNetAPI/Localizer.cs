using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace LocalizerDotNetAPI
{
    /// <summary>
    /// Looks up the translations of English source texts in a gettext-style message catalog
    /// (msgctxt, msgid, msgstr) found under Locale/&lt;language&gt;/&lt;product dir&gt;/ beside the program.
    /// A message with no translation comes back as it was given.
    /// </summary>
    public static class Localizer
    {
        // Separates a context from its message in the catalog keys, as gettext does.
        private const char m_contextSeparator = '\u0004';

        private static Dictionary<string, string> m_catalog = new Dictionary<string, string>();

        /// <summary>
        /// Returns the translation of the message, or the message itself.
        /// </summary>
        public static string Localize(string message)
        {
            string translation;
            if (message != null && m_catalog.TryGetValue(message, out translation))
                return translation;

            return message;
        }

        /// <summary>
        /// Returns the translation of the message in the given context; a message the catalog holds
        /// only without context gets that translation, else the message comes back as given.
        /// </summary>
        public static string Localize(string context, string message)
        {
            string translation;
            if (message != null && m_catalog.TryGetValue(context + m_contextSeparator + message, out translation))
                return translation;

            return Localize(message);
        }

        /// <summary>
        /// Looks for Locale/&lt;language&gt;/&lt;product dir&gt;/ beside the program, in the order the product
        /// directories are given. The first one that holds a catalog (*.po) gives its path and the
        /// catalog's name, the message domain; when none does, both are null.
        /// </summary>
        public static void FindProductLocaleDirectory(out string productLocaleDirectory, out string messageDomain,
                                                      string language, string[] possibleProductLocaleDirs)
        {
            productLocaleDirectory = null;
            messageDomain = null;
            if (string.IsNullOrEmpty(language))
                return;

            string languageDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Locale", language);
            foreach (string productDir in possibleProductLocaleDirs)
            {
                string directory = Path.Combine(languageDirectory, productDir);
                if (!Directory.Exists(directory))
                    continue;

                string catalog = Directory.GetFiles(directory, "*.po").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
                if (catalog == null)
                    continue;

                productLocaleDirectory = directory;
                messageDomain = Path.GetFileNameWithoutExtension(catalog);
                return;
            }
        }

        /// <summary>
        /// Loads the catalog &lt;domain&gt;.po of the directory; every later lookup uses it.
        /// </summary>
        public static void SetDefaultMessageDomain(string messageDomain, string productLocaleDirectory)
        {
            m_catalog = ReadCatalog(Path.Combine(productLocaleDirectory, messageDomain + ".po"));
        }

        /// <summary>
        /// Sets the user interface culture of the current thread, and of threads started later, to the
        /// culture whose Windows three-letter code this is (for example "fra" fr-FR, "frc" fr-CA).
        /// An unknown code leaves the culture as it is.
        /// </summary>
        public static void SetLocaleFromThreeLetterAbbrev(string language)
        {
            CultureInfo culture = CultureInfo.GetCultures(CultureTypes.SpecificCultures).FirstOrDefault(c =>
                string.Equals(c.ThreeLetterWindowsLanguageName, language, StringComparison.OrdinalIgnoreCase));
            if (culture == null)
                return;

            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        /// <summary>
        /// Reads the entries of a catalog; the header (empty msgid) and entries with an empty msgstr
        /// are left out.
        /// </summary>
        private static Dictionary<string, string> ReadCatalog(string path)
        {
            var catalog = new Dictionary<string, string>();
            string context = null, id = null, str = null;
            // The keyword whose string the continuation lines ("...") extend.
            string keyword = null;

            foreach (string rawLine in File.ReadAllLines(path, Encoding.UTF8).Concat(new[] { "" }))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("\""))
                {
                    string text = Unquote(line);
                    if (keyword == "msgctxt") context += text;
                    else if (keyword == "msgid") id += text;
                    else if (keyword == "msgstr") str += text;
                    continue;
                }

                // A new msgctxt or msgid, or the end of the file, closes the entry before it.
                if (str != null && (line.Length == 0 || line.StartsWith("msgctxt ") || line.StartsWith("msgid ")))
                {
                    if (str.Length != 0 && id.Length != 0)
                        catalog[context == null ? id : context + m_contextSeparator + id] = str;
                    context = id = str = null;
                }

                if (line.Length == 0 || line.StartsWith("#"))
                    continue;

                int space = line.IndexOf(' ');
                if (space < 0)
                    continue;
                keyword = line.Substring(0, space);
                string value = Unquote(line.Substring(space + 1).Trim());
                if (keyword == "msgctxt") context = value;
                else if (keyword == "msgid") id = value;
                else if (keyword == "msgstr") str = value;
            }

            return catalog;
        }

        /// <summary>
        /// Removes the quotes of a catalog string and reads its escapes.
        /// </summary>
        private static string Unquote(string quoted)
        {
            var text = new StringBuilder();
            for (int i = 1; i < quoted.Length - 1; i++)
            {
                char c = quoted[i];
                if (c == '\\' && i + 1 < quoted.Length - 1)
                {
                    c = quoted[++i];
                    if (c == 'n') c = '\n';
                    else if (c == 't') c = '\t';
                    else if (c == 'r') c = '\r';
                }
                text.Append(c);
            }
            return text.ToString();
        }
    }
}
