/*
 * Starts the application. It hooks a handler for unhandled exceptions, opens the logging session,
 * parses the command line and sets the interface language. It then runs a ParentForm built around
 * a new Report on this STA thread until that form closes.
 */
using System;
using System.Windows.Forms;
using FSLogging;
using FSSupportDataCollector.ReportDetails;
using IxvaDor.Forms;
using IxvaDor.Localizing;
using IxvaDor.Logging;
using LocalizerDotNetAPI;
using System.Globalization;

namespace IxvaDor
{
    internal static class Program
    {
        /// <summary>
        /// Main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // Setup handler for unhandled exceptions of the application domain.
            AppDomain.CurrentDomain.UnhandledException += ApplicationUnhandledExceptions;

            // Start the logging session.
            ContinuousLogging.StartLoggingSession();

            // Parse the command line.
            CommandLine.Parse(args);
            // With the debug switch, this modal box halts start-up so a debugger can be attached
            // before localization and the forms run.
            if (CommandLine.Debug)
                MessageBox.Show("Debug", "Attach!");

            // Initialize Localization
            InitializeLocalization(CommandLine.Language);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ParentForm(new Report()));
        }

        /// <summary>
        /// Initialize the localization.
        /// </summary>
        private static void InitializeLocalization(string language)
        {
            // Without a command-line language, the current culture's code is used instead. Both
            // branches pass through the Locale-folder fallback before the language is applied.
            if (string.IsNullOrEmpty(language))
            {
                // Obtain default language from our OS.
                string currLocale = AppLocalization.GetThreeLetterLanguageCode(CultureInfo.CurrentCulture);
                FSLogging.Logging.FSLogInformation(Logger.General, "No language passed by command-line. " +
                                                         "Using region language {0}", currLocale);

                AppLocalization.InitializeLocalization(AppLocalization.FallbackToSupportedThreeLettersAbbrev(currLocale));
            }
            else
                AppLocalization.InitializeLocalization(AppLocalization.FallbackToSupportedThreeLettersAbbrev(language));
        }

        /// <summary>
        /// The handler is hooked first in Main, so errors raised in logging, parsing or
        /// localization also reach it. It shows a localized message box and takes no other action.
        /// </summary>
        private static void ApplicationUnhandledExceptions(object sender, UnhandledExceptionEventArgs e)
        {
            const string errorMessage = "A fatal error has occurred, and this application must close...";
            string localizedErrorMessage = Localizer.Localize(errorMessage);

            const string title = "ALRATO Support Tool Critical Error";
            string localizedTitle = Localizer.Localize(title);

            MessageBox.Show(localizedErrorMessage, localizedTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }
}
