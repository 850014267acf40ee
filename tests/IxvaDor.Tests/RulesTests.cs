/*
 * Checks the support-data collector's rules one at a time: parsing arguments into the static
 * CommandLine settings, falling back to an installed locale folder, loading a .po catalog and
 * looking messages up with and without context, writing the report and its progress, reading the
 * registry URL override, and copying the log. Several tests change static state (the CommandLine
 * fields, the default message domain) and reset or restore it themselves, which relies on the
 * assembly-wide setting in Ui.cs that turns off test parallelization. Temporary folders come from
 * Ui.TempFolder and are deleted in finally blocks, so a failed assertion leaves none behind.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using FSSupportDataCollector.ReportDetails;
using IxvaDor.Localizing;
using IxvaDor.Logging;
using LocalizerDotNetAPI;
using WebServices;
using Xunit;

namespace IxvaDor.Tests
{
    public class RulesTests
    {
        [Fact]
        public void CommandLinePatternsMatchAnywhereIgnoringCaseAndLaterMatchesWin()
        {
            // Reset the static settings first, so the asserts below see only what this Parse call
            // sets and nothing left over from another test.
            CommandLine.Debug = false;
            CommandLine.Language = null;
            CommandLine.ParentProduct = null;

            // Trace: "-language:deu" matches, then "/LANGUAGE:frabc" matches later and replaces
            // it, leaving "fra"; the case is ignored and only three letters are kept.
            // "x-product:Dragon12" matches although the pattern is not at the start of the
            // argument, and the trailing digits are dropped. The unknown "other" does not make
            // Parse return false.
            Assert.True(CommandLine.Parse(new[] { "-language:deu", "/LANGUAGE:frabc", "x-product:Dragon12", "other", "/Debug" }));

            Assert.Equal("fra", CommandLine.Language);
            Assert.Equal("Dragon", CommandLine.ParentProduct);
            Assert.True(CommandLine.Debug);
        }

        [Fact]
        public void LanguageFallsBackToAnInstalledFolderByExactNameThenByTwoLetters()
        {
            // An installed "fra" folder matches exactly. "frc" has no folder, so it falls back to
            // a folder sharing its first two letters, "fr". "deu" matches neither and yields the
            // current application language.
            Assert.Equal("fra", AppLocalization.FallbackToSupportedThreeLettersAbbrev("fra"));
            Assert.Equal("fra", AppLocalization.FallbackToSupportedThreeLettersAbbrev("frc"));
            Assert.Equal(AppLocalization.ApplicationLanguage, AppLocalization.FallbackToSupportedThreeLettersAbbrev("deu"));

            // Both null and the invariant culture map to "enu". fr-CA gives its own three-letter
            // code, lower-cased as "frc".
            Assert.Equal("enu", AppLocalization.GetThreeLetterLanguageCode(null));
            Assert.Equal("enu", AppLocalization.GetThreeLetterLanguageCode(CultureInfo.InvariantCulture));
            Assert.Equal("frc", AppLocalization.GetThreeLetterLanguageCode(new CultureInfo("fr-CA")));
        }

        [Fact]
        public void CatalogIsFoundPerLanguageAndLookedUpWithAndWithoutContext()
        {
            string directory, domain;
            // The candidate folders are tried in order. "Missing" has no fra subfolder, so the
            // search moves on to TechnicalSupportTools under Locale/fra next to the test binaries.
            Localizer.FindProductLocaleDirectory(out directory, out domain, "fra", new[] { "Missing", "TechnicalSupportTools" });
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Locale", "fra", "TechnicalSupportTools"), directory);
            Assert.Equal("IxvaDor", domain);

            // When no deu folder is installed, both outputs are null rather than a default.
            Localizer.FindProductLocaleDirectory(out directory, out domain, "deu", new[] { "TechnicalSupportTools" });
            Assert.Null(directory);
            Assert.Null(domain);

            string folder = Ui.TempFolder();
            try
            {
                // The catalog covers each lookup below: a header entry with an empty msgid, a
                // plain entry, the same msgid under a msgctxt, a msgid split over quoted lines
                // with escaped quotes and a newline, and an entry whose msgstr is empty.
                File.WriteAllText(Path.Combine(folder, "Test.po"),
                    "msgid \"\"\nmsgstr \"Content-Type: text/plain; charset=UTF-8\\n\"\n\n" +
                    "msgid \"Open\"\nmsgstr \"Ouvrir\"\n\n" +
                    "msgctxt \"Menu:Open\"\nmsgid \"Open\"\nmsgstr \"Ouvrir...\"\n\n" +
                    "# split over lines, with escapes\nmsgid \"\"\n\"Line \\\"one\\\"\\n\"\n\"two\"\nmsgstr \"Ligne \\\"un\\\"\\ndeux\"\n\n" +
                    "msgid \"Untranslated\"\nmsgstr \"\"\n");
                // This replaces the catalog the other tests use, which is why the finally block
                // restores it.
                Localizer.SetDefaultMessageDomain("Test", folder);

                Assert.Equal("Ouvrir", Localizer.Localize("Open"));
                Assert.Equal("Ouvrir...", Localizer.Localize("Menu:Open", "Open"));
                // A context that is not in the catalog falls back to the context-free entry for
                // the same msgid.
                Assert.Equal("Ouvrir", Localizer.Localize("Other:Open", "Open"));
                // Split lines are joined and escapes are decoded before matching, so the key
                // contains a real quote and a real newline.
                Assert.Equal("Ligne \"un\"\ndeux", Localizer.Localize("Line \"one\"\ntwo"));
                // An empty msgstr counts as untranslated, so the msgid itself comes back.
                Assert.Equal("Untranslated", Localizer.Localize("Untranslated"));
                // Looking up the empty string gives an empty string, not the text of the header
                // entry.
                Assert.Equal("", Localizer.Localize(""));
            }
            finally
            {
                // Puts the French catalog back before the folder holding Test.po is removed.
                AppLocalization.InitializeLocalization("fra");
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ReportWritesTheSystemDetailsWithProgressFromZeroToHundred()
        {
            // Set before Generate so that Application.txt includes the parent-product line.
            CommandLine.ParentProduct = "Dragon";
            var report = new Report();
            // Initialize must create the report folder before Generate writes into it.
            report.Initialize();
            try
            {
                Assert.True(Directory.Exists(report.ReportPath));
                var progress = new RecordedProgress();
                report.Generate(progress);
                report.WriteUploadErrorFile("Connection refused");

                Assert.Equal(0, progress.Values[0]);
                Assert.Equal(100, progress.Values[progress.Values.Count - 1]);
                // Comparing the list with a SortedSet made from it requires strictly rising
                // values. For example, 0, 50, 50, 100 becomes the set 0, 50, 100 and fails, and so
                // would a value that falls.
                Assert.Equal(progress.Values, new SortedSet<int>(progress.Values));
                // A detail line may be in either file, so the two files are joined and searched as
                // one.
                string details = File.ReadAllText(Path.Combine(report.ReportPath, "System.txt")) +
                                 File.ReadAllText(Path.Combine(report.ReportPath, "Application.txt"));
                Assert.Contains("Operating system: " + Environment.OSVersion, details);
                Assert.Contains("Machine name: " + Environment.MachineName, details);
                Assert.Contains("Application language: " + AppLocalization.ApplicationLanguage, details);
                Assert.Contains("Parent product: Dragon", details);
                Assert.Contains("Connection refused", File.ReadAllText(Path.Combine(report.ReportPath, "UploadError.txt")));
            }
            finally
            {
                Directory.Delete(report.ReportPath, true);
            }
        }

        [Fact]
        public void UrlOverrideIsReadFromTheMachineRegistryElseEmpty()
        {
            // With the value removed, the helper gives an empty string, not null.
            TestEnvironment.SetUrlOverride(null);
            Assert.Equal("", UrlHelper.GetUrlOverride("IxvaDor"));

            TestEnvironment.SetUrlOverride("http://127.0.0.1:1");
            Assert.Equal("http://127.0.0.1:1", UrlHelper.GetUrlOverride("IxvaDor"));
            // "Other" has no value under the same key, so it gives an empty string even while the
            // IxvaDor override is set.
            Assert.Equal("", UrlHelper.GetUrlOverride("Other"));
        }

        [Fact]
        public void LogIsCopiedIntoAnExistingFolderOnly()
        {
            // Starting the session has to create IxvaDor.etl in the temp folder before CopyLog is
            // tried.
            ContinuousLogging.StartLoggingSession();
            string log = Path.Combine(Path.GetTempPath(), "IxvaDor.etl");
            Assert.True(File.Exists(log));

            string folder = Ui.TempFolder();
            try
            {
                ContinuousLogging.CopyLog(folder);
                // Copying into a folder that does not exist is expected to do nothing: no
                // exception is thrown and no folder is created.
                ContinuousLogging.CopyLog(Path.Combine(folder, "missing"));

                Assert.True(File.Exists(Path.Combine(folder, "IxvaDor.etl")));
                Assert.False(Directory.Exists(Path.Combine(folder, "missing")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Unlike Progress&lt;T&gt;, this adds each value at once on the calling thread, so the
        /// list is complete and in call order when Generate returns.
        /// </summary>
        private class RecordedProgress : IProgress<int>
        {
            public readonly List<int> Values = new List<int>();

            public void Report(int value)
            {
                Values.Add(value);
            }
        }
    }
}
