// Stand-in for the HTML engine of Mono's WebBrowser control. Debian's Mono has no engine (no
// libgluezilla), so with MONO_BROWSER_ENGINE=webkit Mono.WebBrowser.Manager loads this assembly,
// mono-webkit, and creates Mono.WebKit.WebBrowser. It parses the document into a plain tree of
// elements, attributes and text, reports the load as finished on the host control's UI thread,
// and paints the document's plain text on the host control. It runs no script, lays out no CSS
// and draws nothing else; members that nothing reaches throw NotImplementedException.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser
    {
        private readonly Document document;
        private Control host;
        private List<string> lines = new List<string>();

        public WebBrowser()
        {
            document = new Document(this);
        }

        internal Control Host => host;

        public bool Load(IntPtr handle, int width, int height)
        {
            host = Control.FromHandle(handle);
            host.Paint += PaintText;
            return true;
        }

        /// <summary>
        /// Parses the document, then raises LoadFinished on the host's UI thread once the caller
        /// has returned, as an engine does.
        /// </summary>
        public void Render(string html)
        {
            document.Parse(html);
            lines = document.BodyElement.Lines();
            host.BeginInvoke((MethodInvoker)delegate
            {
                host.Invalidate();
                LoadFinished?.Invoke(this, new LoadFinishedEventArgs("about:blank"));
            });
        }

        private void PaintText(object sender, PaintEventArgs e)
        {
            for (int i = 0; i < lines.Count; i++)
                e.Graphics.DrawString(lines[i], host.Font, Brushes.Black, Element.Margin, Element.Margin + i * Element.LineHeight);
        }

        public IDocument Document => document;

        // Calls that only steer a real engine.
        public void Activate() { }
        public void Deactivate() { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Resize(int width, int height) { }
        public void Shutdown() { }

        public void ExecuteScript(string script) => throw new NotImplementedException();
        public void Render(byte[] data) => throw new NotImplementedException();
        public void Render(string html, string uri, string contentType) => throw new NotImplementedException();
        public bool Initialized => throw new NotImplementedException();
        public INavigation Navigation => throw new NotImplementedException();
        public bool Offline { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IWindow Window => throw new NotImplementedException();

        public event AlertEventHandler Alert;
        public event ContextMenuEventHandler ContextMenuShown;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event EventHandler Focus;
        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event LoadCommitedEventHandler LoadCommited;
        public event LoadFinishedEventHandler LoadFinished;
        public event LoadStartedEventHandler LoadStarted;
        public event NodeEventHandler MouseClick;
        public event NodeEventHandler MouseDoubleClick;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseUp;
        public event NavigationRequestedEventHandler NavigationRequested;
        public event ProgressChangedEventHandler ProgressChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event StatusChangedEventHandler StatusChanged;
    }
}
