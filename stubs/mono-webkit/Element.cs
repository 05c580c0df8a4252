// Part of the stand-in HTML engine (see WebBrowser.cs): an element or text node of the plain
// document tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    internal class Element : IElement
    {
        /// <summary>Each line of text is this high, and the body has this margin around it.</summary>
        internal const int LineHeight = 20;
        internal const int Margin = 8;

        private static readonly HashSet<string> Blocks = new HashSet<string>(("address article aside blockquote br button dd div dl dt fieldset " +
            "figure footer form h1 h2 h3 h4 h5 h6 header hr li main nav ol p pre section table tr ul").Split(' '));
        private static readonly HashSet<string> Hidden = new HashSet<string> { "head", "script", "style", "title" };

        protected readonly WebBrowser engine;
        /// <summary>Lower-case tag name; null for a text node, whose text is in Text.</summary>
        internal readonly string Name;
        internal readonly string Text;
        internal readonly Dictionary<string, string> Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal List<Element> Children = new List<Element>();

        internal Element(WebBrowser engine, string name, string text = null)
        {
            this.engine = engine;
            Name = name;
            Text = text;
        }

        /// <summary>The plain text, one entry a line: block elements start a new line.</summary>
        internal List<string> Lines()
        {
            StringBuilder text = new StringBuilder();
            AppendText(text);
            // Lines are not wrapped to any width: a long paragraph stays one line, where a browser
            // wraps it to the page.
            return text.ToString().Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0).ToList();
        }

        private void AppendText(StringBuilder text)
        {
            if (Name == null)
            {
                // Whitespace collapses even inside pre, where a browser keeps it as written.
                text.Append(Regex.Replace(Text, @"\s+", " "));
                return;
            }
            if (Hidden.Contains(Name))
                return;
            bool block = Blocks.Contains(Name);
            if (block)
                text.Append('\n');
            foreach (Element child in Children)
                child.AppendText(text);
            if (block)
                text.Append('\n');
        }

        private void Collect(string tagName, ElementList found)
        {
            foreach (Element child in Children)
            {
                // The tag name "*" matches nothing here, while a browser's
                // getElementsByTagName("*") returns every element.
                if (string.Equals(child.Name, tagName, StringComparison.OrdinalIgnoreCase))
                    found.Add(child);
                child.Collect(tagName, found);
            }
        }

        public IElementCollection GetElementsByTagName(string id)
        {
            ElementList found = new ElementList();
            Collect(id, found);
            return found;
        }

        /// <summary>"className" reads the class attribute, as in Internet Explorer.</summary>
        public string GetAttribute(string name)
        {
            return Attributes.TryGetValue(name == "className" ? "class" : name, out string value) ? value : string.Empty;
        }

        /// <summary>
        /// The height comes from the count of text lines, not from layout, on any element and not
        /// only the body: two lines give 2 × 20 + 2 × 8 = 56 whatever the font or the element
        /// margins.
        /// </summary>
        public int ScrollHeight => Lines().Count * LineHeight + 2 * Margin;
        /// <summary>
        /// This is the host control's width even where the content is wider, where a browser
        /// reports the content's width.
        /// </summary>
        public int ScrollWidth => engine.Host.Width;
        /// <summary>
        /// These always read 0 and setting them throws, where a browser reports and changes the
        /// scroll offset.
        /// </summary>
        public int ScrollLeft { get => 0; set => throw new NotImplementedException(); }
        public int ScrollTop { get => 0; set => throw new NotImplementedException(); }

        /// <summary>Setting the document element's HTML loads a new document.</summary>
        public string OuterHTML
        {
            get => throw new NotImplementedException();
            set
            {
                if (Name != "html")
                    throw new NotImplementedException();
                engine.Render(value);
            }
        }

        public void FireEvent(string eventName)
        {
            if (eventName != "onclick")
                throw new NotImplementedException();
            // Only this element's Click handlers run: the event does not bubble to parents and has
            // no default action, unlike a DOM click.
            Click?.Invoke(this, new NodeEventArgs(this));
        }

        public event NodeEventHandler Click;
        public event NodeEventHandler DoubleClick;
        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseOver;
        public event NodeEventHandler MouseUp;
        public event NodeEventHandler OnBlur;
        public event NodeEventHandler OnFocus;

        public INode AppendChild(INode child) => throw new NotImplementedException();
        public void AttachEventHandler(string eventName, Delegate handler) => throw new NotImplementedException();
        public void AttachEventHandler(string eventName, EventHandler handler) => throw new NotImplementedException();
        public void DetachEventHandler(string eventName, Delegate handler) => throw new NotImplementedException();
        public void DetachEventHandler(string eventName, EventHandler handler) => throw new NotImplementedException();
        public INode InsertBefore(INode newChild, INode refChild) => throw new NotImplementedException();
        public INode RemoveChild(INode child) => throw new NotImplementedException();
        public INode ReplaceChild(INode newChild, INode oldChild) => throw new NotImplementedException();
        public IntPtr AccessibleObject => throw new NotImplementedException();
        IAttributeCollection INode.Attributes => throw new NotImplementedException();
        public INodeList ChildNodes => throw new NotImplementedException();
        public INode FirstChild => throw new NotImplementedException();
        public INode LastChild => throw new NotImplementedException();
        public string LocalName => throw new NotImplementedException();
        public INode Next => throw new NotImplementedException();
        public IDocument Owner => throw new NotImplementedException();
        public INode Parent => throw new NotImplementedException();
        public INode Previous => throw new NotImplementedException();
        public NodeType Type => throw new NotImplementedException();
        public string Value { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public IElement AppendChild(IElement child) => throw new NotImplementedException();
        public void Blur() => throw new NotImplementedException();
        public void Focus() => throw new NotImplementedException();
        public bool HasAttribute(string name) => throw new NotImplementedException();
        public void ScrollIntoView(bool alignWithTop) => throw new NotImplementedException();
        public void SetAttribute(string name, string value) => throw new NotImplementedException();
        public IElementCollection All => throw new NotImplementedException();
        IElementCollection IElement.Children => throw new NotImplementedException();
        public int ClientHeight => throw new NotImplementedException();
        public int ClientWidth => throw new NotImplementedException();
        public Stream ContentStream => throw new NotImplementedException();
        public bool Disabled { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string InnerHTML { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string InnerText { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public int OffsetHeight => throw new NotImplementedException();
        public int OffsetLeft => throw new NotImplementedException();
        public IElement OffsetParent => throw new NotImplementedException();
        public int OffsetTop => throw new NotImplementedException();
        public int OffsetWidth => throw new NotImplementedException();
        public string OuterText { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Style { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public int TabIndex { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string TagName => throw new NotImplementedException();
    }

    internal class ElementList : ArrayList, IElementCollection
    {
        IElement IElementCollection.this[int index] { get => (IElement)this[index]; set => this[index] = value; }
        INode INodeList.this[int index] { get => (INode)this[index]; set => this[index] = value; }
    }
}
