/*
 * Shows an HTML notification in a borderless, topmost, rounded-corner window that either centers
 * on screen or slides up above the bottom-right corner of the primary screen's working area. The
 * caller sets the content with setForm. When the embedded browser finishes loading,
 * covAlertBrowser_DocumentCompleted measures the body height, sizes the window and hooks the
 * dismiss buttons. For the above-systray type it also starts a timer that raises the window in
 * steps. Dismissal through the form's button or a matching HTML button goes to processDismiss,
 * which resets the form and raises OnDisplayCompleted with the message id and exit status.
 * ResetForm returns everything to a hidden state with a fresh browser and timer, so one instance
 * serves successive messages.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
namespace RaldeLia {
    public partial class NotifyForm : Form {
        /// <summary>
        /// Bit flags choosing placement; the constructor and document handler test each bit
        /// separately, so both may be set at once.
        /// </summary>
        [Flags]
        public enum FormTypeFlags {
            POPUP_CENTER = 1,
            POPUP_ABOVESYSTRAY = 2,
        }
        /// <summary>
        /// Mirrors the DWM attribute id and corner values passed to DwmSetWindowAttribute; only the
        /// rounded preference is used here.
        /// </summary>
        public enum DWMWINDOWATTRIBUTE
        {
            DWMWA_WINDOW_CORNER_PREFERENCE = 33
        }
        public enum DWM_WINDOW_CORNER_PREFERENCE
        {
            DWMWCP_DEFAULT = 0,
            DWMWCP_DONOTROUND = 1,
            DWMWCP_ROUND = 2,
            DWMWCP_ROUNDSMALL = 3
        }
        /// <summary>
        /// Id of the message being shown; ResetForm leaves it unchanged, so processDismiss still
        /// reports it after resetting.
        /// </summary>
        public int MsgId;
        /// <summary>
        /// True from setForm until ResetForm.
        /// </summary>
        public bool displaying = false;
        /// <summary>
        /// Set by hover events on the form, action panel, button and HTML body, and cleared by
        /// their leave events.
        /// </summary>
        private bool isHover = false;
        private int liveInterval = 2;                         // the duration of the window (default: 2 seconds)
        /// <summary>
        /// Body height of the loaded document in pixels, the target the slide-up animation
        /// approaches.
        /// </summary>
        private float intendedHeight = 0;
        /// <summary>
        /// Milliseconds elapsed in the slide-up animation, advanced by interval on each tick.
        /// </summary>
        private float currTime = 0;
        private Timer initTimer = new Timer();                // animation timer..
        private bool timerRunning = false;                    // safety for running same timer tick event.
        private FormTypeFlags type = FormTypeFlags.POPUP_ABOVESYSTRAY;
        private int interval = 25;                            // 25 milliseconds update rate (timer)
        private float transitionTime = 300.0f;                // 300 milliseconds transition time
        private WebBrowser covAlertBrowser;
        private string iconColor;
        /// <summary>
        /// PreserveSig is false, so a failing HRESULT from the call is raised as an exception
        /// rather than returned.
        /// </summary>
        [DllImport("dwmapi.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        internal static extern void DwmSetWindowAttribute(IntPtr hwnd,
            DWMWINDOWATTRIBUTE attribute,
            ref DWM_WINDOW_CORNER_PREFERENCE pvAttribute,
            uint cbAttribute);
        public NotifyForm(FormTypeFlags formType = FormTypeFlags.POPUP_ABOVESYSTRAY) {
            InitializeComponent();
            FormBorderStyle = FormBorderStyle.None;
            DWMWINDOWATTRIBUTE attribute = DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE;
            DWM_WINDOW_CORNER_PREFERENCE preference = DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_ROUND;
            try
            {
                // Reading Handle creates the window handle if it does not exist yet; the last
                // argument is the byte size of the preference, four bytes for this int-backed
                // enum.
                DwmSetWindowAttribute(this.Handle, attribute, ref preference, sizeof(uint));
            }
            catch (System.Exception)
            {
                // Swallow errors, as windows <11 will not support this and throw an exception
            }
            // Topmost and fully transparent until a document finishes loading.
            TopMost = true;
            Opacity = 0.0d;
            this.Hide();
            type = formType;
            // The center bit selects CenterScreen; otherwise placement is manual and done by
            // SetWindowToBottomRightOfScreen.
            if((type & FormTypeFlags.POPUP_CENTER) == FormTypeFlags.POPUP_CENTER){
                StartPosition = FormStartPosition.CenterScreen;
            } else {
                StartPosition = FormStartPosition.Manual;
            }
            // ResetForm creates the first browser, so setForm can be called right after
            // construction.
            ResetForm();
        }
        public event DisplayCompletedEventHandler OnDisplayCompleted;
        /// <summary>
        /// Replaces the embedded browser with a new one and disposes the old, so each message
        /// starts from a fresh document with no earlier DOM handlers.
        /// </summary>
        private void RebuildBrowser() {
            if(covAlertBrowser != null) { 
                this.Controls.Remove(covAlertBrowser);
                covAlertBrowser.Dispose();
            }
            covAlertBrowser = new WebBrowser();
            this.Controls.Add(covAlertBrowser);
            covAlertBrowser.ScrollBarsEnabled = false;
            covAlertBrowser.IsWebBrowserContextMenuEnabled = false;
            covAlertBrowser.AllowWebBrowserDrop = false;
            covAlertBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(covAlertBrowser_DocumentCompleted);
            // Navigation is blocked, so links in the HTML cannot move the browser away from the
            // supplied content.
            covAlertBrowser.AllowNavigation = false;
            covAlertBrowser.AllowWebBrowserDrop = false;
            covAlertBrowser.Dock = DockStyle.Top;
            covAlertBrowser.Location = new Point(0, 0);
            covAlertBrowser.MinimumSize = new Size(20, 20);
            covAlertBrowser.Name = "covAlertBrowser";
            covAlertBrowser.ScriptErrorsSuppressed = true;
            // Form and browser widths are both fixed at 720 pixels, overriding the designer size;
            // the bottom-right position is computed from this width.
            Width = 720;
            covAlertBrowser.Width = 720;
            Trace.WriteLine("Width: " + Width.ToString() + " bWidth: " + covAlertBrowser.Width.ToString());
            covAlertBrowser.TabIndex = 0;
        }
        /// <summary>
        /// Hides the form and clears animation and hover state; it is called on construction and on
        /// every dismissal.
        /// </summary>
        public void ResetForm() {
            Trace.WriteLine("NotifyForm: ResetForm");
            Opacity = 0.0d;
            displaying = false;
            Hide();
            // Disposing and replacing the timer drops the Tick handler added by startInitTimer, so
            // handlers do not pile up over repeated displays.
            if(initTimer != null) {
                initTimer.Dispose();
                initTimer = new Timer();
            }
            currTime = 0;
            timerRunning = false;
            intendedHeight = 0;
            isHover = false;
            RebuildBrowser();
            if((type & FormTypeFlags.POPUP_ABOVESYSTRAY) == FormTypeFlags.POPUP_ABOVESYSTRAY){
                // With height -100 the top edge lands at working-area height plus 90, e.g. 1130
                // for a 1040-pixel area, below the visible area until the next display repositions
                // it.
                SetWindowToBottomRightOfScreen(-100);
            }
        }
        /// <summary>
        /// Stores the id, lifetime and color, then hands the HTML to the browser; the window is
        /// shown later, when loading completes.
        /// </summary>
        public void setForm(int msgId, string htmlStr, uint ttlInterval = 2, string color = "yellow") {
            MsgId = msgId;
            Trace.WriteLine("NotifyForm: setForm: " + ttlInterval);
            displaying = true;
            liveInterval = (int)ttlInterval;
            iconColor = color;
            Trace.WriteLine("OS Version: " + Environment.OSVersion.Version.Major.ToString() + "." + Environment.OSVersion.Version.Minor.ToString());
            // On OS version 6.0 only, inline base64 images are swapped for a local GIF named after
            // the color, e.g. "red" gives Resources/aro_icon_red.gif under the current directory.
            if ((Environment.OSVersion.Version.Major == 6) && (Environment.OSVersion.Version.Minor == 0)) {
                // WebBrowser control doesn't support base64 embedded gifs on this OS version
                var iconUrl = "file:///" + Path.GetFullPath(".").Replace("\\", "/") + $"/Resources/aro_icon_" + iconColor + ".gif";
                // The pattern covers the src attribute through the base64 payload but not the
                // closing quote, so only the URL inside the quotes changes.
                htmlStr = Regex.Replace(htmlStr, @"src=""data:image/[a-z]*;base64,[a-zA-Z0-9+\/=]*", "src=\"" + iconUrl);
            }
            // Setting DocumentText loads asynchronously and later raises DocumentCompleted.
            covAlertBrowser.DocumentText = htmlStr;
        }
        /// <summary>
        /// Each call adds another Tick handler to the current timer, so it relies on ResetForm
        /// replacing the timer between displays.
        /// </summary>
        private void startInitTimer() {
            initTimer.Interval = interval;
            initTimer.Tick += new EventHandler(intermediateInitTimer);
            Trace.WriteLine("NotifyForm: start animation timer");
            initTimer.Start();
            timerRunning = true;
        }
        /// <summary>
        /// Each tick raises the window by a linear share of intendedHeight: with 25 ms ticks and a
        /// 300 ms transition the first tick uses weight 25/300, about 0.083, and the twelfth
        /// reaches 300, takes the else branch with weight 1.0 and stops.
        /// </summary>
        private void intermediateInitTimer(Object sender, EventArgs myEventArgs) {
            // prevent overlaps of the timer.
            if(timerRunning == true) {
                // Cleared while the tick works and set again only if another step follows, so a
                // tick arriving during the work or after the last step does nothing.
                timerRunning = false;
                currTime = currTime + interval;
                var weightValue = currTime / transitionTime;
                if(currTime < transitionTime) {
                    // The timer is stopped during the move and restarted afterward, so the next
                    // tick comes a full interval after this step finishes.
                    initTimer.Stop();
                    SetWindowToBottomRightOfScreen(intendedHeight * weightValue);
                    timerRunning = true;
                    initTimer.Start();
                } else {
                    timerRunning = false;
                    SetWindowToBottomRightOfScreen(intendedHeight * weightValue);
                    initTimer.Stop();
                }
            }
        }
        /// <summary>
        /// Runs once per loaded document; since each display gets a new browser, the body handlers
        /// attached here are not doubled.
        /// </summary>
        private void covAlertBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
            Trace.WriteLine("NotifyForm: EVENT covAlertBrowser_DocumentCompleted");
            if(Opacity == 0.0d) {
                Opacity = 1.0d;
                Show();
            }
            covAlertBrowser.Document.Body.MouseOver += new HtmlElementEventHandler(Body_MouseOver);
            covAlertBrowser.Document.Body.MouseLeave += new HtmlElementEventHandler(Body_MouseLeave);
            foreach (HtmlElement elem in covAlertBrowser.Document.GetElementsByTagName("button")){
                // The className attribute must equal this string exactly; a button with extra or
                // reordered classes gets no dismiss handler.
                if(elem.GetAttribute("className") == "btn btn-primary"){
                    elem.Click += new HtmlElementEventHandler(dismiss_Click);
                }
            }
            // Kludge to "fix" sizing issues
            intendedHeight = covAlertBrowser.Document.Body.ScrollRectangle.Height;
            Trace.WriteLine("NotifyForm: covAlertBrowser_DocumentCompleted intendedHeight2: " + intendedHeight.ToString());
            // Form and browser take the body's full scroll height, so the whole body fits without
            // scrolling.
            setHeight(intendedHeight);
            Trace.WriteLine(">>>>>>>>>>>>>>>>> WIDTH " + Width.ToString());
            Trace.WriteLine(">>>>>>>>>>>>>>>>> WIDTH " + covAlertBrowser.Width.ToString());
            if((type & FormTypeFlags.POPUP_ABOVESYSTRAY) == FormTypeFlags.POPUP_ABOVESYSTRAY){
                // Starts the slide with the top edge 10 pixels above the working-area height, so
                // the animation grows upward from there.
                SetWindowToBottomRightOfScreen(0);
                startInitTimer();
            }
            if((type & FormTypeFlags.POPUP_CENTER) == FormTypeFlags.POPUP_CENTER){
                CenterToScreen();
            }
            if(Opacity == 0.0d) {
               Opacity = 1.0d;
               Show();
            }
        }
        /// <summary>
        /// Casts truncate the fraction, e.g. 412.9 becomes 412 for both form and browser.
        /// </summary>
        private void setHeight(float height) {
            Height = (int)(height);
            covAlertBrowser.Height = (int)(height);
            Trace.WriteLine("setHeight: " + height.ToString() + "/" + Height.ToString() + "/" + covAlertBrowser.Height.ToString());
        }
        private void dismiss_Click(object sender, HtmlElementEventArgs e) {
            processDismiss(ExitStatus.USER_DISMISSED);
        }
        private void Body_MouseOver(object sender, HtmlElementEventArgs e) {
            _mouseHover(sender, e);
        }
        private void Body_MouseLeave(object sender, HtmlElementEventArgs e) {
            _mouseLeave(sender, e);
        }
        /// <summary>
        /// Places the top-left corner so the window sits height pixels above the working-area
        /// height with a 10-pixel margin; for a 1920x1040 area, width 720 and height 400 this gives
        /// (1190, 630). Both coordinates use the working area's size, not its origin.
        /// </summary>
        private void SetWindowToBottomRightOfScreen(float height) {
            StartPosition = FormStartPosition.Manual;
            Location = new Point(
                ( 
                    (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - this.Width) - 10
                ), 
                (
                    (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - (int)height) - 10
                )
            );
        }
        private static void DisplayNotification(Object sender, EventArgs e) {
            Form form = (Form)sender;
            form.ShowInTaskbar = false;
            form.Opacity = 1.0d;
            form.Show();
        }
        /// <summary>
        /// The form is reset before the event fires. A subscriber must be attached, since the event
        /// is raised without a null check.
        /// </summary>
        public void processDismiss(ExitStatus exitCode) {
            Trace.WriteLine("NotifyForm: processDismiss");
            ResetForm();
            OnDisplayCompleted(this, new DisplayCompletedEventArgs(MsgId, exitCode));
        }
        private void dismissButton_MouseClick(object sender, MouseEventArgs e) {
            processDismiss(ExitStatus.USER_DISMISSED);
        }
        /// <summary>
        /// Builds a closed rounded rectangle from four arcs of diameter radius joined by straight
        /// edges; the edges end at Rect.Width and Rect.Height, so it matches the rectangle when it
        /// starts at the origin, as in dismissButton_Paint.
        /// </summary>
        public GraphicsPath getRoundPath(RectangleF Rect, int radius){
            // Half the diameter, where each straight edge meets its corner arc; for radius 12 the
            // edges start 6 pixels in from each corner.
            float r2 = radius / 2f;
            GraphicsPath GraphPath = new GraphicsPath();
            GraphPath.AddArc(Rect.X, Rect.Y, radius, radius, 180, 90);
            GraphPath.AddLine(Rect.X + r2, Rect.Y, Rect.Width - r2, Rect.Y);
            GraphPath.AddArc(Rect.X + Rect.Width - radius, Rect.Y, radius, radius, 270, 90);
            GraphPath.AddLine(Rect.Width, Rect.Y + r2, Rect.Width, Rect.Height - r2);
            GraphPath.AddArc(Rect.X + Rect.Width - radius, Rect.Y + Rect.Height - radius, radius, radius, 0, 90);
            GraphPath.AddLine(Rect.Width - r2, Rect.Height, Rect.X + r2, Rect.Height);
            GraphPath.AddArc(Rect.X, Rect.Y + Rect.Height - radius, radius, radius, 90, 90);
            GraphPath.AddLine(Rect.X, Rect.Height - r2, Rect.X, Rect.Y + r2);
            GraphPath.CloseFigure();
            return GraphPath;
        }
        private void dismissButton_Paint(object sender, PaintEventArgs e)
        {
            base.OnPaint(e);
            var Canvas = (Button)sender;
            var rReg = new RectangleF(0, 0, Canvas.Width, Canvas.Height);
            using (var GraphPath = getRoundPath(rReg, 12))
            {
                // Clipping the button to the path removes the square corners outside the arcs.
                Canvas.Region = new Region(GraphPath);
                using (Pen pen = new Pen(ColorTranslator.FromHtml("#666666")))
                {
                    // Inset keeps the outline inside the path, so the clip region does not cut it
                    // off.
                    pen.Alignment = PenAlignment.Inset;
                    e.Graphics.DrawPath(pen, GraphPath);
                }
            }
            Canvas.ForeColor = ColorTranslator.FromHtml("#666666");
        }
        private void actionsPanel_Paint(object sender, PaintEventArgs e)
        {
            // Draws only a 1-pixel top border; the other three sides have width 0 and no style.
            ControlPaint.DrawBorder(e.Graphics, actionsPanel.ClientRectangle,
                Color.Transparent, 0, ButtonBorderStyle.None,
                ColorTranslator.FromHtml("#DDDDDD"), 1, ButtonBorderStyle.Solid,
                Color.Transparent, 0, ButtonBorderStyle.None,
                Color.Transparent, 0, ButtonBorderStyle.None);
        }
        // isHover tracking
        private void _mouseHover(object sender, EventArgs e) {
            isHover = true;
        }
        private void _mouseLeave(object sender, EventArgs e) {
            isHover = false;
        }
        private void NotifyForm_MouseHover(object sender, EventArgs e) {
            _mouseHover(sender, e);
        }
        private void NotifyForm_MouseLeave(object sender, EventArgs e) {
            _mouseLeave(sender, e);
        }
        private void actionsPanel_MouseHover(object sender, EventArgs e)
        {
            _mouseHover(sender, e);
        }
        private void actionsPanel_MouseLeave(object sender, EventArgs e)
        {
            _mouseLeave(sender, e);
        }
        private void dismissButton_MouseHover(object sender, EventArgs e)
        {
            _mouseHover(sender, e);
        }
        private void dismissButton_MouseLeave(object sender, EventArgs e)
        {
            _mouseLeave(sender, e);
        }
    }
    /// <summary>
    /// Carries the message id and exit status to OnDisplayCompleted subscribers; both are set once
    /// in the constructor and read only through the getter methods.
    /// </summary>
    public class DisplayCompletedEventArgs : EventArgs{
        private ExitStatus ExitCode { get; set; } 
        private int Id { get; set; }
        public DisplayCompletedEventArgs(int id, ExitStatus exit){
            Id = id;
            ExitCode = exit;
        }
        public ExitStatus GetExitCode() {
            return ExitCode;
        }
        public int GetId() {
            return Id;
        }
    }
}
