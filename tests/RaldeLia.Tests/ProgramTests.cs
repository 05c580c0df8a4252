/*
 * xUnit tests that start the tray program through RunningApp, with or without debug, send it
 * alerts, and check the tray icon, the alert forms, the queue inspector's rows and the output
 * lines. Anything on a form is read or done through app.Ui, which runs a function on the program's
 * UI thread and returns its value. app.WaitUntil waits for a condition, given with a message,
 * while app.Rows and app.Lines read the inspector's rows and the matching output lines. Each test
 * disposes its app at the end of its using block, and the last test builds a QueueInspector alone
 * on a UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static RaldeLia.Tests.RunningApp;

namespace RaldeLia.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// This is the version the agent DLL in the test folder reports, checked both through
        /// GetVersion and on the About window's label.
        /// </summary>
        private const string StubVersion = "1.0.0.1 0x5106";

        /// <summary>
        /// Icons are compared by their pixels, not by reference. The icon is drawn to a bitmap and
        /// read row by row, so in a 32-pixel-wide bitmap, index 33 is pixel (1, 1).
        /// </summary>
        private static int[] Pixels(Icon icon)
        {
            Bitmap bitmap = icon.ToBitmap();
            return Enumerable.Range(0, bitmap.Width * bitmap.Height).Select(i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width).ToArgb()).ToArray();
        }

        /// <summary>
        /// Sets the badge to count on the UI thread and returns the pixels the tray icon then
        /// shows, so two counts can be compared by what is drawn.
        /// </summary>
        private static int[] Badge(RunningApp app, int count) => app.Ui(() =>
        {
            DemoForm.cIcon.UpdateIcon(count);
            return Pixels(TrayIcon.Icon);
        });

        /// <summary>
        /// Gives the rows in listing order as State/ExitCode, e.g. "DISPLAYING/NONE QUEUED/NONE"
        /// for one alert showing and one waiting.
        /// </summary>
        private static string States(RunningApp app) => string.Join(" ", app.Rows().Select(row => row.State + "/" + row.ExitCode));

        [Fact]
        public void StartRegistersWithTheAgentDllAndCreatesTheTrayIcon()
        {
            using (RunningApp app = new RunningApp())
            {
                // Comparing whole arrays means each of these lines must be logged exactly once.
                Assert.Equal(new[] { "DllType:  AMD64" }, app.Lines("DllType"));
                Assert.Equal(new[] { "regReturn:  0" }, app.Lines("regReturn"));
                Assert.Equal(StubVersion, app.Form.version.GetVersion());
                // The tray icon is visible with this text, and its first menu item is the one the
                // About test clicks.
                Assert.Equal(new[] { "Brightwater MDR", "True", "About" }, app.Ui(() => new[] { TrayIcon.Text, TrayIcon.Visible.ToString(), TrayIcon.ContextMenu.MenuItems[0].Text }));
                // Without debug the tray icon never shows a count.
                Assert.Equal(Pixels(Resource1.CovalenceIcon), Badge(app, 3));
            }
        }

        [Fact]
        public void AlertsGoToTheirFormInTheColourOfTheirFlagsAndEmptyOnesAreIgnored()
        {
            using (RunningApp app = new RunningApp(debug: true))
            {
                // This alert has nothing after its two numbers. It gets no row, yet the callback
                // still fires for it, hence five Callback Fired lines against four rows.
                app.Alert("1 1");
                app.Alert("225 1 <b>centre, all colours</b>");
                app.Alert("98 1 <b>tray, orange and yellow</b>");
                app.Alert("33 1 <b>centre, yellow</b>");
                app.Alert("1 1 <b>centre, no colour</b>");
                app.WaitUntil(() => app.Rows().Count == 4, "four alerts are listed");
                Assert.Equal("CENTER red, SYSTRAY orange, CENTER yellow, CENTER yellow", string.Join(", ", app.Rows().Select(row => row.Type + " " + row.IconColor)));
                Assert.Equal(5, app.Lines("Callback Fired").Length);
                // A centre alert and a tray alert show at the same time, one on each form.
                Assert.True(app.Ui(() => Static<NotifyForm>("nForm1").displaying && Static<NotifyForm>("nForm2").displaying));
                // The wait gets a longer limit because the three centre alerts share one form and
                // show one after another.
                app.WaitUntil(() => app.Rows().All(row => row.State == TransState.REMOVED), "all are shown", 15);
            }
        }

        [Fact]
        public void StartedWithDebugTheInspectorFollowsEachAlertThroughItsQueueFirstInFirstOut()
        {
            using (RunningApp app = new RunningApp(debug: true))
            {
                // Started with debug, the inspector window is open from the start.
                Assert.True(app.Ui(() => Static<QueueInspector>("qInst").Visible));
                app.Alert("1 1 <p>first</p>");
                app.Alert("1 1 <p>second</p>");
                app.WaitUntil(() => app.Rows().Count == 2, "both alerts are listed");
                // Both centre alerts share one queue: the first shows while the second waits
                // behind it.
                Assert.Equal("DISPLAYING/NONE QUEUED/NONE", States(app));
                // The tray icon shows that one waits.
                Assert.NotEqual(Pixels(Resource1.CovalenceIcon), app.Ui(() => Pixels(TrayIcon.Icon)));
                // The second leaves QUEUED only after the first is REMOVED with TIMEOUT, so the
                // form holds one alert at a time.
                app.WaitUntil(() => States(app) == "REMOVED/TIMEOUT DISPLAYING/NONE", "the second shows once the first timed out");
                app.WaitUntil(() => States(app) == "REMOVED/TIMEOUT REMOVED/TIMEOUT", "the second timed out");
                // The logged exit lines come in row order, each with TIMEOUT, so the alerts finish
                // in the order they were sent.
                Assert.Equal(app.Rows().Select(row => "MAIN: Form1 Exit Code: " + row.Id + " : TIMEOUT"), app.Lines("MAIN: Form1 Exit Code"));
            }
        }

        [Fact]
        public void TheTrayBadgeCountsUpToNineThenShowsNinePlus()
        {
            using (RunningApp app = new RunningApp(debug: true))
            {
                // Count 0 shows the plain icon, and 1 differs from 0. Also 10 differs from 9,
                // while 10 and 23 draw the same, so every count above 9 shares one badge.
                Assert.Equal(Pixels(Resource1.CovalenceIcon), Badge(app, 0));
                Assert.NotEqual(Badge(app, 0), Badge(app, 1));
                Assert.NotEqual(Badge(app, 9), Badge(app, 10));
                Assert.Equal(Badge(app, 10), Badge(app, 23));
                // A badge's icon handle is released once the next badge shows: after a first 2000
                // badges, 2000 more keep well under the 4 KB of a 32x32 icon each.
                Func<long> grown = () => app.Ui(() =>
                {
                    // Collecting twice around the finalizer wait removes objects freed by
                    // finalizers before the working set is read.
                    Func<long> settled = () => { GC.Collect(); GC.WaitForPendingFinalizers(); GC.Collect(); return Process.GetCurrentProcess().WorkingSet64; };
                    long before = settled();
                    // The counts cycle 2, 3, …, 12, 1 (count % 12 + 1), so both single-digit
                    // badges and the one for counts above 9 are drawn.
                    for (int count = 1; count <= 2000; count++)
                        DemoForm.cIcon.UpdateIcon(count % 12 + 1);
                    return settled() - before;
                });
                // The first run's growth is discarded because it includes one-time costs such as
                // loading and compiling, so only the second run is measured.
                grown();
                // The bound is 2000 × 4096 / 2 = 4,096,000 bytes, half of what 2000 kept 4 KB
                // icons would add. long.MinValue lets a shrinking working set pass.
                Assert.InRange(grown(), long.MinValue, 2000 * 4096 / 2);
            }
        }

        [Fact]
        public void ACentreAlertShowsCentredAndAsHighAsItsContent()
        {
            using (RunningApp app = new RunningApp())
            {
                NotifyForm form = Static<NotifyForm>("nForm1");
                // Two paragraphs make two lines of plain text in the test HTML engine, and the
                // height below is checked against that.
                app.Alert("1 1 <p>Disk full</p><p>Drive C: has no space left</p>");
                // Waiting for Opacity 1 makes sure the bounds are read once the form is fully
                // shown.
                app.WaitUntil(() => form.Visible && form.Opacity == 1, "the alert shows");
                Rectangle bounds = app.Ui(() => form.Bounds), area = app.Ui(() => Screen.PrimaryScreen.WorkingArea);
                // 56 is two lines of 20 pixels plus an 8-pixel margin above and below, the sum the
                // stub engine's ScrollHeight gives, so the form takes its height from its content.
                Assert.Equal(2 * 20 + 2 * 8, bounds.Height);
                // The form's centre must lie within one pixel of the working area's centre, both
                // across and down.
                Assert.Equal(area.Width / 2, bounds.X + bounds.Width / 2, 1.0);
                Assert.Equal(area.Height / 2, bounds.Y + bounds.Height / 2, 1.0);
                app.WaitUntil(() => !form.displaying, "it timed out");
            }
        }

        [Fact]
        public void ATrayAlertStartsAtTheBottomRightAndRises()
        {
            using (RunningApp app = new RunningApp())
            {
                NotifyForm form = Static<NotifyForm>("nForm2");
                List<Point> moves = new List<Point>();
                // The handler records every move on the UI thread. Ui needs a value back, so
                // actions here and below return 0.
                app.Ui(() => { form.LocationChanged += (sender, e) => moves.Add(form.Location); return 0; });
                app.Alert("2 1 <p>Tray alert</p>");
                Rectangle area = app.Ui(() => Screen.PrimaryScreen.WorkingArea);
                // The form's final position is 10 pixels above the bottom of the working area.
                app.WaitUntil(() => moves.Count > 0 && moves.Last().Y == area.Height - form.Height - 10, "it has risen");
                // Shown where it was parked below the screen, it starts at the bottom right.
                List<Point> rising = app.Ui(() => moves.SkipWhile(point => point != new Point(area.Width - 720 - 10, area.Height - 10)).ToList());
                // Moves before the start point are dropped, and more than two must remain.
                Assert.True(rising.Count > 2);
                // Zipping the list with itself shifted by one gives each step's change in Y, and
                // every change must be negative, so the form only rises.
                Assert.All(rising.Zip(rising.Skip(1), (before, after) => after.Y - before.Y), step => Assert.True(step < 0));
                app.WaitUntil(() => !form.displaying, "it timed out");
            }
        }

        [Fact]
        public void OnlyThePrimaryButtonDismissesAndTheNextAlertShows()
        {
            using (RunningApp app = new RunningApp())
            {
                NotifyForm form = Static<NotifyForm>("nForm1");
                // The first alert has two buttons, and only the second carries btn-primary. A
                // second alert waits behind it on the same form.
                app.Alert("1 30 <p>Update ready</p><button class=\"btn\">Later</button><button class=\"btn btn-primary\">OK</button>");
                app.Alert("1 1 <p>next</p>");
                app.WaitUntil(() => form.Visible, "the first shows");
                // The buttons come from the form's WebBrowser document in document order, so
                // buttons[0] is Later and buttons[1] is OK.
                HtmlElement[] buttons = app.Ui(() => Field<WebBrowser>(form, "covAlertBrowser").Document.GetElementsByTagName("button").Cast<HtmlElement>().ToArray());
                app.Ui(() => { buttons[0].RaiseEvent("onclick"); return 0; });
                // Clicking the button without btn-primary logs no exit and leaves the form shown.
                Assert.Empty(app.Lines("MAIN: Form1 Exit Code"));
                Assert.True(app.Ui(() => form.Visible));
                app.Ui(() => { buttons[1].RaiseEvent("onclick"); return 0; });
                string[] exits = app.Lines("MAIN: Form1 Exit Code");
                // The OK click gives exactly one exit line, ending in USER_DISMISSED.
                Assert.EndsWith(" : USER_DISMISSED", Assert.Single(exits));
                app.WaitUntil(() => form.Visible, "the next shows");
                app.WaitUntil(() => !form.displaying, "the next timed out");
                // The next alert, once it has timed out, gives the second exit line.
                Assert.EndsWith(" : TIMEOUT", app.Lines("MAIN: Form1 Exit Code")[1]);
            }
        }

        [Fact]
        public void AboutFromTheTrayMenuShowsTheVersionAndTurnsDebugOnWithWhatWaits()
        {
            using (RunningApp app = new RunningApp())
            {
                app.Alert("1 1 <p>first</p>");
                app.Alert("1 1 <p>second</p>");
                // Without debug nothing is listed yet. The wait makes sure the second alert is in
                // the queue when debug is turned on.
                app.WaitUntil(() => Static<Queue<NotifyMsg>>("toast1Queue").Count == 1, "the second waits");
                About about = app.Ui(() =>
                {
                    TrayIcon.ContextMenu.MenuItems[0].PerformClick();
                    // The About instance is read from the tray icon object's about field after the
                    // menu item has opened it.
                    return Field<About>(DemoForm.cIcon, "about");
                });
                Assert.True(app.Ui(() => about.Visible));
                Assert.Equal("Version: " + StubVersion, app.Ui(() => about.Controls["versionLabel"].Text));
                // No inspector exists before debug is turned on.
                Assert.Null(Static<QueueInspector>("qInst"));
                app.Ui(() => { ((Button)about.Controls["debugButton"]).PerformClick(); return 0; });
                Assert.True(app.Ui(() => Static<QueueInspector>("qInst").Visible));
                // Turning debug on lists only what waits: the first alert is already showing and
                // has no row, so there is a single QUEUED row.
                Assert.Equal("QUEUED/NONE", States(app));
                app.WaitUntil(() => States(app) == "REMOVED/TIMEOUT", "the second is shown and removed");
            }
        }

        [Fact]
        public void TheDemoButtonsRaiseACentreAndATrayAlert()
        {
            using (RunningApp app = new RunningApp(debug: true))
            {
                app.Ui(() =>
                {
                    // The form stays hidden, so its buttons are clicked as their Click event.
                    MethodInfo click = typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
                    click.Invoke(Field<Button>(app.Form, "button1"), new object[] { EventArgs.Empty });
                    // The second Invoke's result is returned only because Ui takes a function with
                    // a value.
                    return click.Invoke(Field<Button>(app.Form, "button2"), new object[] { EventArgs.Empty });
                });
                app.WaitUntil(() => app.Rows().Count == 2, "both alerts are listed");
                // Each demo button raises one alert with its own kind, timeout and colour, and
                // both show at once on their separate forms.
                Assert.Equal("CENTER 5 red DISPLAYING SYSTRAY 3 yellow DISPLAYING", string.Join(" ", app.Rows().Select(row => $"{row.Type} {row.Timeout} {row.IconColor} {row.State}")));
                app.WaitUntil(() => States(app) == "REMOVED/TIMEOUT REMOVED/TIMEOUT", "both timed out");
            }
        }

        [Fact]
        public void ClosingTheMainFormEndsTheProgramAndRemovesTheTrayIcon()
        {
            NotifyIcon icon;
            // The icon is fetched while the program runs and checked after the app is disposed at
            // the end of the using block; by then it must be hidden.
            using (RunningApp app = new RunningApp())
                icon = app.Ui(() => TrayIcon);
            Assert.False(icon.Visible);
        }

        [Fact]
        public void GetDllMachineTypeReadsThePeHeaderAndRefusesAnythingElse()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory, notPe = Path.GetTempFileName();
            // The agent DLL beside the tests is an x64 image. A file of 64 zero bytes is not a PE
            // image, and the method throws a plain Exception with this message.
            Assert.Equal(DemoForm.MachineType.AMD64, DemoForm.GetDllMachineType(Path.Combine(folder, "PelneVanSysTrayDll.dll")));
            File.WriteAllBytes(notPe, new byte[64]);
            Assert.Equal("Can't find PE header", Assert.Throws<Exception>(() => DemoForm.GetDllMachineType(notPe)).Message);
        }

        [Fact]
        public void TheInspectorsRowsFollowItsTransactions() => OnUiThread(() =>
        {
            // The inspector is built and filled directly on a UI thread without the program, so
            // only its own methods are exercised.
            using (QueueInspector inspector = new QueueInspector())
            {
                inspector.Show();
                NotifyMsg centre = new NotifyMsg(7, DisplayType.CENTER, "a", 5, "red"), tray = new NotifyMsg(8, DisplayType.SYSTRAY, "b", 3, "yellow");
                inspector.AddTransaction(centre, TransState.DISPLAYING);
                inspector.AddTransaction(tray, TransState.QUEUED);
                inspector.UpdateTransaction(7, DisplayType.CENTER, TransState.REMOVED, ExitStatus.USER_DISMISSED);
                // Id 8 is a SYSTRAY row, so this CENTER update matches no row and changes nothing.
                inspector.UpdateTransaction(8, DisplayType.CENTER, TransState.REMOVED, ExitStatus.TIMEOUT);
                DataGridView grid = (DataGridView)inspector.Controls["transactionGrid"];
                // Each row becomes its cells' displayed text joined by commas, in column order Id,
                // Type, Timeout, Color, State, Exit Code, and rows are joined by spaces.
                Func<string> rows = () => string.Join(" ", grid.Rows.Cast<DataGridViewRow>().Select(row => string.Join(",", row.Cells.Cast<DataGridViewCell>().Select(cell => cell.FormattedValue))));
                Assert.Equal("7,CENTER,5,red,REMOVED,USER_DISMISSED 8,SYSTRAY,3,yellow,QUEUED,NONE", rows());
                // An update that passes no exit code sets it back to NONE.
                inspector.UpdateTransaction(8, DisplayType.SYSTRAY, TransState.DISPLAYING);
                Assert.Equal("7,CENTER,5,red,REMOVED,USER_DISMISSED 8,SYSTRAY,3,yellow,DISPLAYING,NONE", rows());
                // ResetData relists both messages as QUEUED with NONE, dropping their earlier
                // states and exit codes. Rows from the first queue come first.
                inspector.ResetData(new Queue<NotifyMsg>(new[] { centre }), new Queue<NotifyMsg>(new[] { tray }));
                Assert.Equal("7,CENTER,5,red,QUEUED,NONE 8,SYSTRAY,3,yellow,QUEUED,NONE", rows());
            }
        });
    }
}
