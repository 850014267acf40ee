/*
 * Chooses and applies the interface language through the Localizer library. Program first turns a
 * culture into a three-letter code with GetThreeLetterLanguageCode. It then maps that code onto a
 * folder under the Locale directory beside the executable with
 * FallbackToSupportedThreeLettersAbbrev. Finally it passes the result to InitializeLocalization,
 * which records it in ApplicationLanguage only when the library finds the message files.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using FSLogging;
using LocalizerDotNetAPI;

namespace IxvaDor.Localizing
{
    public class AppLocalization
    {
        /// <summary>
        /// The globally static application language. This defaults
        /// to English, but will be changed when localization is
        /// initialized with another supported language.
        /// </summary>
        public static string ApplicationLanguage { get; private set; } = "enu";

        public static void InitializeLocalization(string language)
        {
            FSLogging.Logging.FSLogInformation(Logger.General, "Initializing localization with", language);

            string productLocaleDirectory;
            string messageDomain;
            string[] possibleProductLocaleDirs = { "TechnicalSupportTools" };
            // The results come back through out parameters, and the check below treats a null or
            // empty value in either one as no messages found for this language.
            Localizer.FindProductLocaleDirectory(out productLocaleDirectory, out messageDomain, language,
                                                 possibleProductLocaleDirs);

            // If the locale manager subsystem is able to find the messages...
            if (!string.IsNullOrEmpty(messageDomain) && !string.IsNullOrEmpty(productLocaleDirectory))
            {
                Localizer.SetDefaultMessageDomain(messageDomain, productLocaleDirectory);
                Localizer.SetLocaleFromThreeLetterAbbrev(language);

                ApplicationLanguage = language;
            }
            else
            {
                FSLogging.Logging.FSLogInformation(Logger.General, "Defaulting language to", ApplicationLanguage);
                // ApplicationLanguage still holds its earlier value here, which is "enu" unless an
                // earlier call succeeded. Only the locale is set on this path; no message domain
                // is registered.
                Localizer.SetLocaleFromThreeLetterAbbrev(ApplicationLanguage);
            }
        }


        public static string GetThreeLetterLanguageCode(CultureInfo culture)
        {
            string commonLanguageRuntimeLocale;

            // A null or invariant culture yields "enu"; otherwise the Windows three-letter name is
            // lower-cased, so "DEU" becomes "deu".
            if (Equals(culture, CultureInfo.InvariantCulture) || culture == null)
                commonLanguageRuntimeLocale = "enu";
            else
                commonLanguageRuntimeLocale = culture.ThreeLetterWindowsLanguageName;

            return commonLanguageRuntimeLocale.ToLower();
        }
        
        /// <summary>
        /// This method looks at the locale folders in the installation directory
        /// and tries to find a folder that shares a language with the system culture.
        /// </summary>
        public static string FallbackToSupportedThreeLettersAbbrev(string language)
        {
            var localeDirectories = Directory.GetDirectories(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "Locale"));
            
            foreach (var localeDirectory in localeDirectories)
            {
                // An exact, case-sensitive folder-name match returns the input unchanged.
                if (Path.GetFileName(localeDirectory).Equals(language))
                    return language;
            }

            // Otherwise the first two letters are compared, ignoring case, with each folder's
            // first two letters. For example, "enz" with folders "deu" and "enu" returns "enu".
            // Substring needs at least two characters in the language and in every folder name.
            string shortLanguage = language.Substring(0, 2);
            foreach (var localeDirectory in localeDirectories)
            {
                var folder = Path.GetFileName(localeDirectory);
                if (string.Equals(shortLanguage, folder.Substring(0, 2), StringComparison.OrdinalIgnoreCase))
                {
                    FSLogging.Logging.FSLogInformation(Logger.General, language,
                        " not supported for localization." +
                        "Falling back to ", folder);
                    return folder.ToLower();
                }
            }

            // When no folder shares the prefix, the current ApplicationLanguage is returned.
            return ApplicationLanguage;
        }
    }
}
