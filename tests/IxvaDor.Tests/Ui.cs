using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using IxvaDor.Forms;
using Xunit;

// The pages share one display, the static log session and the localizer.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxvaDor.Tests
{
    /// <summary>
    /// Runs pages on their own UI thread and drives them through their controls.
    /// </summary>
    internal static class Ui
    {
        public const int Timeout = 30000;

        // Mono's Windows Forms synchronization context posts to the thread that made the first one,
        // so every form of the tests lives on this one thread.
        private static readonly BlockingCollection<Action> m_work = StartUiThread();

        private static BlockingCollection<Action> StartUiThread()
        {
            var work = new BlockingCollection<Action>();
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return work;
        }

        /// <summary>Starts the body on the UI thread; the task ends with it.</summary>
        public static Task Start(Action body)
        {
            var done = new TaskCompletionSource<bool>();
            m_work.Add(() =>
            {
                try
                {
                    body();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        /// <summary>Runs the body on the UI thread and waits for it.</summary>
        public static void Run(Action body)
        {
            Task run = Start(body);
            Assert.True(run.Wait(2 * Timeout), "UI thread timed out");
        }

        /// <summary>Handles the thread's messages until the condition holds.</summary>
        public static void PumpUntil(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.ElapsedMilliseconds > Timeout)
                    throw new TimeoutException("Condition not met");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Shows a parent window on its welcome page, as Program does.</summary>
        public static ParentForm ShowParent()
        {
            var parent = new ParentForm(new FSSupportDataCollector.ReportDetails.Report());
            parent.Show();
            PumpUntil(() => Page(parent) is WelcomeForm);
            return parent;
        }

        public static Form Page(ParentForm parent)
        {
            Control container = parent.Controls["FormContainer"];
            return container == null || container.Controls.Count == 0 ? null : (Form)container.Controls[0];
        }

        public static T Find<T>(Control owner, string name) where T : Control
        {
            return (T)owner.Controls[name];
        }

        /// <summary>Clicks Continue on the welcome page and waits for the upload page.</summary>
        public static UploadForm Collect(ParentForm parent)
        {
            Find<Button>(Page(parent), "ContinueButton").PerformClick();
            PumpUntil(() => Page(parent) is UploadForm);
            return (UploadForm)Page(parent);
        }

        /// <summary>Raises a control's own event method, as a click or a key press would.</summary>
        public static void Raise(Control control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        /// <summary>
        /// Waits on another thread for the next message box, answers it and returns its caption and text.
        /// </summary>
        public static Task<string[]> AnswerMessageBox(DialogResult answer)
        {
            return Task.Run(() =>
            {
                var clock = Stopwatch.StartNew();
                while (clock.ElapsedMilliseconds < Timeout)
                {
                    Form box = null;
                    try
                    {
                        foreach (Form form in Application.OpenForms)
                            if (form.GetType().Name == "MessageBoxForm" && form.Visible)
                                box = form;
                    }
                    catch (InvalidOperationException)
                    {
                        // The list of open forms changed while it was read.
                    }

                    if (box != null)
                    {
                        string[] shown = null;
                        box.Invoke(new MethodInvoker(() =>
                        {
                            shown = new[] { box.Text, (string)box.GetType().GetField("msgbox_text",
                                BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box) };
                            box.DialogResult = answer;
                        }));
                        return shown;
                    }
                    Thread.Sleep(20);
                }
                throw new TimeoutException("No message box");
            });
        }

        /// <summary>A new empty folder in the temp folder.</summary>
        public static string TempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "IxvaDor.Tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
