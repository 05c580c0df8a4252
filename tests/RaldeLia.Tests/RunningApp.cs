using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RaldeLia.Tests
{
    /// <summary>
    /// RaldeLia as Program joins it (a DemoForm in CustomApplicationContext), on a UI thread, with
    /// the stand-ins of stubs/ beside it: alerts are lines appended to the agent's inbox,
    /// and the program's Trace lines are kept.
    /// </summary>
    sealed class RunningApp : TraceListener
    {
        /// <summary>
        /// Every window is made on one thread: under Mono the first thread that makes one owns the
        /// hidden window to which every later message loop posts its quit message.
        /// </summary>
        private static readonly BlockingCollection<Action> uiWork = new BlockingCollection<Action>();
        private readonly string inbox = Path.GetTempFileName();
        private readonly List<string> lines = new List<string>();
        private readonly ManualResetEventSlim ended = new ManualResetEventSlim();
        public DemoForm Form;

        static RunningApp()
        {
            Thread ui = new Thread(() =>
            {
                foreach (Action work in uiWork.GetConsumingEnumerable())
                    work();
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
        }

        public static void OnUiThread(Action work)
        {
            ExceptionDispatchInfo failure = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            uiWork.Add(() =>
            {
                try { work(); }
                catch (Exception e) { failure = ExceptionDispatchInfo.Capture(e); }
                done.Set();
            });
            done.Wait();
            failure?.Throw();
        }

        public RunningApp(bool debug = false)
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Environment.SetEnvironmentVariable("PELNEVAN_INBOX", inbox);
            Environment.SetEnvironmentVariable("MONO_BROWSER_ENGINE", "webkit");
            Trace.Listeners.Add(this);
            ManualResetEventSlim started = new ManualResetEventSlim();
            uiWork.Add(() =>
            {
                CustomApplicationContext context = new CustomApplicationContext(Form = new DemoForm(debug));
                started.Set();
                Application.Run(context);
                // The next test's program starts afresh, as in a new process.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    form.Dispose();
                ended.Set();
            });
            Assert.True(started.Wait(TimeSpan.FromSeconds(30)), "the program did not start");
        }

        public override void Write(string message) { }

        public override void WriteLine(string message)
        {
            lock (lines)
                lines.Add(message);
        }

        public string[] Lines(string prefix)
        {
            lock (lines)
                return lines.Where(line => line.StartsWith(prefix)).ToArray();
        }

        public void Alert(string line) => File.AppendAllText(inbox, line + "\n");

        public T Ui<T>(Func<T> read) => (T)Form.Invoke(read);

        public void WaitUntil(Func<bool> condition, string what, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!Ui(condition))
            {
                Assert.True(DateTime.Now < end, "timed out waiting until " + what);
                Thread.Sleep(20);
            }
        }

        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        public static T Static<T>(string name) =>
            (T)typeof(DemoForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        public static NotifyIcon TrayIcon => Field<NotifyIcon>(DemoForm.cIcon, "notifyIcon1");

        /// <summary>The rows of the program's QueueInspector.</summary>
        public List<NotifyMsgExtended> Rows() => Ui(() => Static<QueueInspector>("qInst").Controls["transactionGrid"] is DataGridView grid
            ? grid.Rows.Cast<DataGridViewRow>().Select(row => (NotifyMsgExtended)row.DataBoundItem).ToList() : null);

        /// <summary>Ends the program by destroying its main form.</summary>
        protected override void Dispose(bool disposing)
        {
            Form.BeginInvoke((Action)Form.Dispose);
            Assert.True(ended.Wait(TimeSpan.FromSeconds(10)), "the program did not end");
            Trace.Listeners.Remove(this);
            base.Dispose(disposing);
        }
    }
}
