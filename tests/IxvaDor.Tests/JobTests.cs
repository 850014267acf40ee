/*
 * Drives the program's windows on a UI thread the way a user would and checks each job: start-up
 * options, collecting a report, viewing it, uploading it, and cancelling or failing along the way.
 * A test usually starts a ContinuousLogging session and shows the ParentForm. It then moves from
 * the welcome page through collection to the upload, uploading and closing pages, and ends by
 * deleting the report folder the run created. Message boxes block the UI thread, so each is
 * answered through Ui.AnswerMessageBox, set up before the click that shows it, whose result holds
 * the box's strings. Uploads go to the address set with TestEnvironment.SetUrlOverride.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using IxvaDor.Forms;
using IxvaDor.Localizing;
using IxvaDor.Logging;
using Xunit;

namespace IxvaDor.Tests
{
    /// <summary>
    /// The jobs, each through the program's pages as a user drives them.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void StartShowsTheAttachBoxThenTheWelcomePageWithTheLogSessionRunning()
        {
            // Starting and then stopping a session leaves none running over the trace file, so it
            // can be deleted and its return credited to the program run below.
            ContinuousLogging.StartLoggingSession();
            ContinuousLogging.StopLoggingSession();
            File.Delete(Path.Combine(Path.GetTempPath(), "IxvaDor.etl"));
            // With -debug the program shows an Attach! box before its window, so the answer is set
            // up first or the entry point would wait on it.
            Task<string[]> attach = Ui.AnswerMessageBox(DialogResult.OK);

            RunProgram(new[] { "-debug" }, parent =>
            {
                Assert.Equal("Attach!", attach.Result[0]);
                Assert.IsType<WelcomeForm>(Ui.Page(parent));
                Assert.True(File.Exists(Path.Combine(Path.GetTempPath(), "IxvaDor.etl")));
            });
        }

        [Fact]
        public void LanguageOptionFallsBackToTheFrenchFolderAndLocalizesThePages()
        {
            // "frc" has no folder of its own and falls back to "fra", which localizes both the
            // button texts and the accessible names.
            RunProgram(new[] { "-language:frc" }, parent =>
            {
                Assert.Equal("fra", AppLocalization.ApplicationLanguage);
                Assert.Equal("Continuer", Ui.Find<Button>(Ui.Page(parent), "ContinueButton").Text);
                Assert.Equal("Quitter", Ui.Find<Button>(Ui.Page(parent), "ExitButton").AccessibleName);
            });
        }

        [Fact]
        public void ContinueCollectsTheReportWithProgressThenShowsTheUploadPage()
        {
            Ui.Run(() =>
            {
                ContinuousLogging.StartLoggingSession();
                ParentForm parent = Ui.ShowParent();
                Ui.Find<Button>(Ui.Page(parent), "ContinueButton").PerformClick();
                // The bar is captured now because the collection page gives way to the upload
                // page, whose arrival ends the wait below.
                var progressBar = Ui.Find<ProgressBar>((CollectionForm)Ui.Page(parent), "ProgressBar");

                Ui.PumpUntil(() => Ui.Page(parent) is UploadForm);

                Assert.Equal(100, progressBar.Value);
                string[] files = Directory.GetFiles(parent.GetReportPath()).Select(Path.GetFileName).ToArray();
                Assert.Contains("System.txt", files);
                Assert.Contains("Application.txt", files);
                CloseAndDeleteReport(parent);
            });
        }

        [Theory]
        [InlineData(DialogResult.Yes)]
        [InlineData(DialogResult.No)]
        public void CancelCollectionAsksFirst(DialogResult answer)
        {
            Ui.Run(() =>
            {
                ContinuousLogging.StartLoggingSession();
                ParentForm parent = Ui.ShowParent();
                Ui.Find<Button>(Ui.Page(parent), "ContinueButton").PerformClick();
                Form collection = Ui.Page(parent);
                // The page stays until its messages are handled, so Cancel is still there.
                SpinWait.SpinUntil(() => parent.GetReportPath() != null && Directory.Exists(parent.GetReportPath()), Ui.Timeout);
                // Set up before the click, because the box the click shows blocks the UI thread
                // until it is answered.
                Task<string[]> box = Ui.AnswerMessageBox(answer);

                Ui.Find<Button>(collection, "CancelCollectionButton").PerformClick();

                Assert.Equal(Localized("Cancel Collection"), box.Result[0]);
                // Yes hides the window and saves the trace into the report folder; No lets
                // collection continue to the upload page.
                if (answer == DialogResult.Yes)
                {
                    Assert.False(parent.Visible);
                    Assert.True(File.Exists(Path.Combine(parent.GetReportPath(), "IxvaDor.etl")));
                    Directory.Delete(parent.GetReportPath(), true);
                }
                else
                {
                    Ui.PumpUntil(() => Ui.Page(parent) is UploadForm);
                    CloseAndDeleteReport(parent);
                }
            });
        }

        [Fact]
        public void ViewReportOpensTheReportFolderInExplorerBySpaceOrClick()
        {
            // Each Explorer launch adds a line with the folder it opened; the file is cleared so
            // that only this test's two launches are counted.
            File.Delete(TestEnvironment.ExplorerRecord);
            Ui.Run(() =>
            {
                ContinuousLogging.StartLoggingSession();
                ParentForm parent = Ui.ShowParent();
                var link = Ui.Find<LinkLabel>(Ui.Collect(parent), "ViewReportLink");

                // Only the space key opens the folder, so 'x' adds nothing, and the space and the
                // click give the two lines awaited below.
                Ui.Raise(link, "OnKeyPress", new KeyPressEventArgs('x'));
                Ui.Raise(link, "OnKeyPress", new KeyPressEventArgs(' '));
                Ui.Raise(link, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(link.Links[0]));

                Ui.PumpUntil(() => File.Exists(TestEnvironment.ExplorerRecord) &&
                                   File.ReadAllLines(TestEnvironment.ExplorerRecord).Length == 2);
                Assert.All(File.ReadAllLines(TestEnvironment.ExplorerRecord), line => Assert.Equal(parent.GetReportPath(), line));
                CloseAndDeleteReport(parent);
            });
        }

        [Fact]
        public void UploadSendsTheZippedReportWithItsLogUnderTheEmailThenCloses()
        {
            int port = TestEnvironment.FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // Answers a single request and keeps its raw URL and body.
            Task<Tuple<string, byte[]>> received = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                context.Response.Close();
                return Tuple.Create(context.Request.RawUrl, body.ToArray());
            });
            TestEnvironment.SetUrlOverride("http://127.0.0.1:" + port);
            try
            {
                Ui.Run(() =>
                {
                    ContinuousLogging.StartLoggingSession();
                    ParentForm parent = Ui.ShowParent();
                    UploadForm upload = Ui.Collect(parent);
                    var uploadButton = Ui.Find<Button>(upload, "UploadButton");
                    // Upload stays disabled until an e-mail address is typed.
                    Assert.False(uploadButton.Enabled);

                    Ui.Find<TextBox>(upload, "EmailTextBox").Text = "jane+1@example.com";
                    Assert.True(uploadButton.Enabled);
                    uploadButton.PerformClick();
                    // The click switches straight to the uploading page, before the upload
                    // finishes.
                    Assert.IsType<UploadingReportForm>(Ui.Page(parent));

                    Ui.PumpUntil(() => Ui.Page(parent) is ClosingForm);
                    Ui.Find<Button>(Ui.Page(parent), "CloseButton").PerformClick();
                    Assert.False(parent.Visible);
                    Directory.Delete(parent.GetReportPath(), true);
                });

                // The e-mail address goes in the query, escaped: + becomes %2B and @ becomes %40.
                Assert.Equal("/api/report/upload?email=jane%2B1%40example.com", received.Result.Item1);
                string body = Encoding.ASCII.GetString(received.Result.Item2);
                // Read as ASCII, the zip shows its PK signature and its stored file names, among
                // them the trace file.
                Assert.Contains("PK", body);
                Assert.Contains("System.txt", body);
                Assert.Contains("IxvaDor.etl", body);
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void UploadToADownServerWritesTheErrorFileShowsALocalizedBoxAndCloses()
        {
            // French is chosen so the box's title and text can be checked in that language.
            AppLocalization.InitializeLocalization("fra");
            // A free port that nobody listens on, so the upload's connection is refused.
            TestEnvironment.SetUrlOverride("http://127.0.0.1:" + TestEnvironment.FreePort());
            Ui.Run(() =>
            {
                ContinuousLogging.StartLoggingSession();
                ParentForm parent = Ui.ShowParent();
                string[] box = UploadAnsweringTheBox(parent);

                Assert.Equal("Erreur de l'outil d'assistance NordaVo", box[0]);
                Assert.StartsWith("Une erreur s'est produite lors de l'envoi du rapport", box[1]);
                Ui.PumpUntil(() => !parent.Visible);
                // The failure leaves UploadError.txt in the report folder.
                Assert.True(File.Exists(Path.Combine(parent.GetReportPath(), "UploadError.txt")));
                Directory.Delete(parent.GetReportPath(), true);
            });
        }

        [Fact]
        public void AnAddressThatIsNoUrlShowsTheUploadErrorBoxAndCloses()
        {
            // Not a URL at all, so the failure's message names an invalid URI.
            TestEnvironment.SetUrlOverride("127.0.0.1 port 5080");
            Ui.Run(() =>
            {
                ContinuousLogging.StartLoggingSession();
                ParentForm parent = Ui.ShowParent();
                string[] box = UploadAnsweringTheBox(parent);

                Assert.Contains("Invalid URI", box[1]);
                Ui.PumpUntil(() => !parent.Visible);
                Directory.Delete(parent.GetReportPath(), true);
            });
        }

        [Fact]
        public void AReportThatCannotBeZippedShowsTheZippingErrorBoxAndKeepsItsErrorFile()
        {
            // A folder in the zip's place makes zipping fail.
            string zip = Path.Combine(Path.GetTempPath(), "Report.zip");
            File.Delete(zip);
            Directory.CreateDirectory(zip);
            TestEnvironment.SetUrlOverride("http://127.0.0.1:" + TestEnvironment.FreePort());
            try
            {
                Ui.Run(() =>
                {
                    ContinuousLogging.StartLoggingSession();
                    ParentForm parent = Ui.ShowParent();
                    string[] box = UploadAnsweringTheBox(parent);

                    // Zipping has its own error text, distinct from the upload error in the tests
                    // above.
                    Assert.Equal(Localized("An error has occurred while zipping the report, and this application must close..."), box[1]);
                    Ui.PumpUntil(() => !parent.Visible);
                    // No upload of the missing zip follows to write its own error over this one.
                    Thread.Sleep(500);
                    // The error file names the zip that could not be made.
                    Assert.Contains("Report.zip", File.ReadAllText(Path.Combine(parent.GetReportPath(), "UploadError.txt")));
                    Directory.Delete(parent.GetReportPath(), true);
                });
            }
            finally
            {
                Directory.Delete(zip);
            }
        }

        [Fact]
        public void CancelUploadAsksFirstThenClosesWithoutAnError()
        {
            // A server that takes the upload and never answers, so the upload page stays.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            Task<TcpClient> connection = server.AcceptTcpClientAsync();
            TestEnvironment.SetUrlOverride("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
            try
            {
                Ui.Run(() =>
                {
                    ContinuousLogging.StartLoggingSession();
                    ParentForm parent = Ui.ShowParent();
                    UploadForm upload = Ui.Collect(parent);
                    Ui.Find<TextBox>(upload, "EmailTextBox").Text = "jane@example.com";
                    Ui.Find<Button>(upload, "UploadButton").PerformClick();
                    Form uploading = Ui.Page(parent);
                    // Cancel is tried only once the upload has connected, so it hits an upload in
                    // flight.
                    Ui.PumpUntil(() => connection.IsCompleted);

                    // No comes first and keeps the window open; Yes then closes it.
                    foreach (DialogResult answer in new[] { DialogResult.No, DialogResult.Yes })
                    {
                        Task<string[]> box = Ui.AnswerMessageBox(answer);
                        Ui.Find<Button>(uploading, "CancelUploadingReportButton").PerformClick();
                        Assert.Equal(Localized("Cancel Report Upload"), box.Result[0]);
                        Assert.Equal(answer == DialogResult.No, parent.Visible);
                    }
                    // The cancelled upload completes after the window has closed.
                    Thread.Sleep(500);
                    // DoEvents runs whatever the finished upload left for the UI thread before the
                    // error file is looked for.
                    Application.DoEvents();
                    Assert.False(File.Exists(Path.Combine(parent.GetReportPath(), "UploadError.txt")));
                    Directory.Delete(parent.GetReportPath(), true);
                });
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void UnhandledExceptionShowsTheLocalizedFatalErrorBox()
        {
            AppLocalization.InitializeLocalization("fra");
            Task<string[]> box = Ui.AnswerMessageBox(DialogResult.OK);
            // The handler Program registers for the application domain, raised as the runtime does.
            MethodInfo handler = typeof(Program).GetMethod("ApplicationUnhandledExceptions", BindingFlags.NonPublic | BindingFlags.Static);

            // The handler is invoked with a plain exception and IsTerminating set to true; the box
            // it shows is answered by the task set up above.
            Ui.Run(() => handler.Invoke(null, new object[] { AppDomain.CurrentDomain, new UnhandledExceptionEventArgs(new Exception(), true) }));

            Assert.Equal("Erreur critique de l'outil d'assistance ALRATO", box.Result[0]);
            Assert.Equal("Une erreur fatale s'est produite et cette application doit se fermer...", box.Result[1]);
        }

        /// <summary>
        /// Runs the program's entry point with the arguments on the UI thread, checks its window there
        /// once the welcome page shows, then closes it.
        /// </summary>
        private static void RunProgram(string[] args, Action<ParentForm> check)
        {
            // As in a new process.
            CommandLine.Debug = false;
            // Debug and Language are static settings that an earlier run may have left set.
            CommandLine.Language = null;
            // Closed windows leave the list of open forms when the UI thread next handles messages.
            ParentForm[] earlier = Application.OpenForms.OfType<ParentForm>().ToArray();
            // Ui.Start runs the entry point on the UI thread, and it returns once the window
            // closes, which the final Wait checks.
            Task program = Ui.Start(() => typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { args }));

            ParentForm parent = null;
            Assert.True(SpinWait.SpinUntil(() =>
            {
                // A program that failed during start-up ends the wait with its exception instead
                // of a timeout.
                if (program.IsFaulted)
                    throw program.Exception;
                try
                {
                    parent = Application.OpenForms.OfType<ParentForm>().Except(earlier).FirstOrDefault();
                }
                catch (InvalidOperationException)
                {
                    // The list changed while it was read.
                }
                // The page is read through Invoke because the window belongs to the UI thread.
                return parent != null && parent.IsHandleCreated && (bool)parent.Invoke(new Func<bool>(() => Ui.Page(parent) is WelcomeForm));
            }, Ui.Timeout), "No welcome page");
            try
            {
                // The check runs on the UI thread, and the window is closed in finally even when
                // the check fails.
                parent.Invoke(new Action(() => check(parent)));
            }
            finally
            {
                parent.Invoke(new MethodInvoker(parent.Close));
                Assert.True(program.Wait(Ui.Timeout));
            }
        }

        /// <summary>
        /// Collects the report, uploads it under an e-mail and answers the message box that follows.
        /// </summary>
        private static string[] UploadAnsweringTheBox(ParentForm parent)
        {
            UploadForm upload = Ui.Collect(parent);
            Ui.Find<TextBox>(upload, "EmailTextBox").Text = "jane@example.com";
            Task<string[]> box = Ui.AnswerMessageBox(DialogResult.OK);

            Ui.Find<Button>(upload, "UploadButton").PerformClick();
            // Pumping keeps the UI thread handling messages, so the upload can finish and show its
            // box.
            Ui.PumpUntil(() => box.IsCompleted);
            return box.Result;
        }

        private static string Localized(string message)
        {
            // Looks up the text for the language currently set, so expected strings match
            // whichever localization a test chose.
            return LocalizerDotNetAPI.Localizer.Localize(message);
        }

        private static void CloseAndDeleteReport(ParentForm parent)
        {
            parent.Close();
            // The report path is still read after Close, so the window must keep it once closed.
            Directory.Delete(parent.GetReportPath(), true);
        }
    }
}
