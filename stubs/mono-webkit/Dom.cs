// The stand-in engine's document: the current page's address, its title and its HTML
// (DocumentElement.OuterHTML, which Mono's WebBrowser.DocumentText reads and writes).
// Members that nothing calls throw NotSupportedException.
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    public abstract class Node : INode
    {
        public IAttributeCollection Attributes { get { throw new NotSupportedException(); } }
        public INodeList ChildNodes { get { throw new NotSupportedException(); } }
        public INode FirstChild { get { throw new NotSupportedException(); } }
        public INode LastChild { get { throw new NotSupportedException(); } }
        public string LocalName { get { throw new NotSupportedException(); } }
        public INode Next { get { throw new NotSupportedException(); } }
        public IDocument Owner { get { throw new NotSupportedException(); } }
        public INode Parent { get { throw new NotSupportedException(); } }
        public INode Previous { get { throw new NotSupportedException(); } }
        public NodeType Type { get { throw new NotSupportedException(); } }
        public string Value { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public IntPtr AccessibleObject { get { throw new NotSupportedException(); } }
        public INode InsertBefore(INode newChild, INode refChild) { throw new NotSupportedException(); }
        public INode ReplaceChild(INode newChild, INode oldChild) { throw new NotSupportedException(); }
        public INode RemoveChild(INode child) { throw new NotSupportedException(); }
        public INode AppendChild(INode child) { throw new NotSupportedException(); }
        public void FireEvent(string eventName) { throw new NotSupportedException(); }
        public void AttachEventHandler(string eventName, EventHandler handler) { throw new NotSupportedException(); }
        public void DetachEventHandler(string eventName, EventHandler handler) { throw new NotSupportedException(); }
        public void AttachEventHandler(string eventName, Delegate handler) { throw new NotSupportedException(); }
        public void DetachEventHandler(string eventName, Delegate handler) { throw new NotSupportedException(); }
        public event NodeEventHandler Click { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler DoubleClick { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler KeyDown { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler KeyPress { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler KeyUp { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler MouseDown { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler MouseEnter { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler MouseLeave { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler MouseMove { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler MouseOver { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler MouseUp { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler OnFocus { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event NodeEventHandler OnBlur { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
    }

    public class Document : Node, IDocument
    {
        private readonly WebBrowser browser;
        private readonly Element documentElement;

        public Document(WebBrowser browser)
        {
            this.browser = browser;
            documentElement = new Element(browser);
        }

        public string Url { get { return browser.CurrentUrl; } }

        public IElement DocumentElement { get { return documentElement; } }

        /// <summary>
        /// The text of the current page's title element, empty when it has none.
        /// </summary>
        public string Title
        {
            get
            {
                // Reads the raw stored text, not a parsed page. Entities are decoded and only the
                // ends are trimmed, whereas an HTML document's title also collapses each inner run
                // of whitespace to one space.
                Match m = Regex.Match(browser.CurrentHtml, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value.Trim()) : "";
            }
            set { throw new NotSupportedException(); }
        }

        public IElement Active { get { throw new NotSupportedException(); } }
        public string ActiveLinkColor { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public IElementCollection Anchors { get { throw new NotSupportedException(); } }
        public IElementCollection Applets { get { throw new NotSupportedException(); } }
        public string Background { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public string BackColor { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public IElement Body { get { throw new NotSupportedException(); } }
        public string Charset { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public string Cookie { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public IDocumentType DocType { get { throw new NotSupportedException(); } }
        public string Domain { get { throw new NotSupportedException(); } }
        public string ForeColor { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public IElementCollection Forms { get { throw new NotSupportedException(); } }
        public IElementCollection Images { get { throw new NotSupportedException(); } }
        public IDOMImplementation Implementation { get { throw new NotSupportedException(); } }
        public string LinkColor { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public IElementCollection Links { get { throw new NotSupportedException(); } }
        public IStylesheetList Stylesheets { get { throw new NotSupportedException(); } }
        public string VisitedLinkColor { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public IWindow Window { get { throw new NotSupportedException(); } }
        public IAttribute CreateAttribute(string name) { throw new NotSupportedException(); }
        public IElement CreateElement(string tagName) { throw new NotSupportedException(); }
        public IElement GetElementById(string id) { throw new NotSupportedException(); }
        public IElement GetElement(int x, int y) { throw new NotSupportedException(); }
        public IElementCollection GetElementsByTagName(string name) { throw new NotSupportedException(); }
        public void Write(string text) { throw new NotSupportedException(); }
        public string InvokeScript(string script) { throw new NotSupportedException(); }
        public event EventHandler LoadStopped { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
    }

    public class Element : Node, IElement
    {
        private readonly WebBrowser browser;

        public Element(WebBrowser browser)
        {
            this.browser = browser;
        }

        /// <summary>
        /// Setting it loads that HTML as a new page at about:blank, as IE does for DocumentText.
        /// </summary>
        public string OuterHTML
        {
            // Gives back the text exactly as it was last set. A browser instead serializes its
            // parsed tree, which can differ in case and quoting and can add head or body tags.
            get { return browser.CurrentHtml; }
            set { browser.Open("about:blank", value); }
        }

        public IElementCollection All { get { throw new NotSupportedException(); } }
        public IElementCollection Children { get { throw new NotSupportedException(); } }
        public int ClientWidth { get { throw new NotSupportedException(); } }
        public int ClientHeight { get { throw new NotSupportedException(); } }
        public int ScrollHeight { get { throw new NotSupportedException(); } }
        public int ScrollWidth { get { throw new NotSupportedException(); } }
        public int ScrollLeft { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public int ScrollTop { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public int OffsetHeight { get { throw new NotSupportedException(); } }
        public int OffsetWidth { get { throw new NotSupportedException(); } }
        public int OffsetLeft { get { throw new NotSupportedException(); } }
        public int OffsetTop { get { throw new NotSupportedException(); } }
        public IElement OffsetParent { get { throw new NotSupportedException(); } }
        public string InnerText { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public string InnerHTML { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public string OuterText { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public string Style { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public int TabIndex { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public string TagName { get { throw new NotSupportedException(); } }
        public bool Disabled { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public Stream ContentStream { get { throw new NotSupportedException(); } }
        public IElement AppendChild(IElement child) { throw new NotSupportedException(); }
        public void Blur() { throw new NotSupportedException(); }
        public void Focus() { throw new NotSupportedException(); }
        public bool HasAttribute(string name) { throw new NotSupportedException(); }
        public string GetAttribute(string name) { throw new NotSupportedException(); }
        public IElementCollection GetElementsByTagName(string name) { throw new NotSupportedException(); }
        public void ScrollIntoView(bool alignWithTop) { throw new NotSupportedException(); }
        public void SetAttribute(string name, string value) { throw new NotSupportedException(); }
    }
}
