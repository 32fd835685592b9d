// Stand-in web engine for Mono's WebBrowser control, which has no engine on these machines.
// Mono loads it when MONO_BROWSER_ENGINE=webkit (assembly mono-webkit, found on MONO_PATH).
// It draws nothing and fetches nothing: it keeps the history of addresses and of the HTML set
// through DocumentText, and raises the load events the control turns into Navigating,
// Navigated and DocumentCompleted. Members that nothing calls throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser
    {
        private class Page
        {
            public string Url;
            public string Html;
        }

        private readonly List<Page> history = new List<Page>();
        private int index = -1;
        private IntPtr handle;
        private bool cancelled;
        private bool enabled = true;
        private readonly Document document;
        private readonly Navigation navigation;

        public WebBrowser()
        {
            document = new Document(this);
            navigation = new Navigation(this);
        }

        internal string CurrentUrl { get { return index >= 0 ? history[index].Url : null; } }

        internal string CurrentHtml { get { return index >= 0 ? history[index].Html : ""; } }

        internal bool CanMove(int step) { return index + step >= 0 && index + step < history.Count; }

        public bool Load(IntPtr handle, int width, int height)
        {
            this.handle = handle;
            // Mono's DocumentTitle reads an HtmlDocument that only the control's Document getter
            // creates; this handler comes before the program's and runs that getter.
            Control().DocumentCompleted += (s, e) => { var unused = Control().Document; };
            return true;
        }

        /// <summary>
        /// A new address or HTML becomes the current page; the pages after the current one are
        /// dropped, as a browser drops its forward history.
        /// </summary>
        internal void Open(string url, string html)
        {
            if (!Start(url)) return;
            history.RemoveRange(index + 1, history.Count - index - 1);
            history.Add(new Page { Url = url, Html = html });
            index = history.Count - 1;
            Finish();
        }

        /// <summary>
        /// Back (-1), Forward (1) and Reload (0) load a page already in the history.
        /// </summary>
        internal bool Move(int step)
        {
            if (!CanMove(step) || !Start(history[index + step].Url)) return false;
            index += step;
            Finish();
            return true;
        }

        /// <summary>
        /// Mono's Control.OnEnabledChanged calls Refresh, which its WebBrowser turns into a reload,
        /// so every modal dialog would reload the page twice; a reload that comes with a change of
        /// the control's Enabled state is that repaint and is skipped.
        /// </summary>
        internal void Reload()
        {
            bool repaint = Control().Enabled != enabled;
            enabled = Control().Enabled;
            if (!repaint) Move(0);
        }

        private bool Start(string url)
        {
            // Mono does not pass a Cancel set in the control's Navigating back to its engine, so
            // this handler, attached after the program's, reads it.
            Control().Navigating -= ReadCancel;
            Control().Navigating += ReadCancel;
            cancelled = false;
            if (LoadStarted != null) LoadStarted(this, new LoadStartedEventArgs(url, null));
            return !cancelled;
        }

        private void ReadCancel(object sender, WebBrowserNavigatingEventArgs e)
        {
            cancelled = e.Cancel;
        }

        private void Finish()
        {
            if (LoadCommited != null) LoadCommited(this, new LoadCommitedEventArgs(CurrentUrl));
            if (LoadFinished != null) LoadFinished(this, new LoadFinishedEventArgs(CurrentUrl));
        }

        private System.Windows.Forms.WebBrowser Control()
        {
            return (System.Windows.Forms.WebBrowser)System.Windows.Forms.Control.FromHandle(handle);
        }

        public IDocument Document { get { return document; } }
        public INavigation Navigation { get { return navigation; } }

        public void Shutdown() { }
        public void FocusOut() { }
        public void Activate() { }
        public void Deactivate() { }
        public void Resize(int width, int height) { }

        public void FocusIn(FocusOption focus) { throw new NotSupportedException(); }
        public void Render(byte[] data) { throw new NotSupportedException(); }
        public void Render(string html) { throw new NotSupportedException(); }
        public void Render(string html, string uri, string contentType) { throw new NotSupportedException(); }
        public void ExecuteScript(string script) { throw new NotSupportedException(); }
        public bool Initialized { get { throw new NotSupportedException(); } }
        public IWindow Window { get { throw new NotSupportedException(); } }
        public bool Offline { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event LoadFinishedEventHandler LoadFinished;
#pragma warning disable 67 // subscribed by the control, never raised
        public event NodeEventHandler MouseClick;
        public event EventHandler Focus;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event ProgressChangedEventHandler ProgressChanged;
        public event AlertEventHandler Alert;
        public event StatusChangedEventHandler StatusChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event ContextMenuEventHandler ContextMenuShown;
#pragma warning restore 67
        public event NodeEventHandler KeyDown { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler KeyPress { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler KeyUp { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler MouseDoubleClick { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler MouseDown { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler MouseEnter { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler MouseLeave { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler MouseMove { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler MouseUp { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NavigationRequestedEventHandler NavigationRequested { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
    }

    public class Navigation : INavigation
    {
        private readonly WebBrowser browser;

        public Navigation(WebBrowser browser)
        {
            this.browser = browser;
        }

        public void Go(string url) { browser.Open(url, ""); }
        public bool Back() { return browser.Move(-1); }
        public bool Forward() { return browser.Move(1); }
        public void Reload(ReloadOption option) { browser.Reload(); }
        public bool CanGoBack { get { return browser.CanMove(-1); } }
        public bool CanGoForward { get { return browser.CanMove(1); } }

        public void Home() { throw new NotSupportedException(); }
        public void Reload() { throw new NotSupportedException(); }
        public void Stop() { throw new NotSupportedException(); }
        public void Go(int offset) { throw new NotSupportedException(); }
        public void Go(int offset, bool relative) { throw new NotSupportedException(); }
        public void Go(string url, LoadFlags flags) { throw new NotSupportedException(); }
        public int HistoryCount { get { throw new NotSupportedException(); } }
    }
}
