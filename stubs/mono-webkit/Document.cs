// Part of the stand-in HTML engine (see WebBrowser.cs): the document, and the parser that turns
// HTML into its plain tree. Content outside <head> goes into the body, as in a browser.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    internal class Document : Element, IDocument
    {
        private static readonly Regex Token = new Regex(@"<!--.*?-->|<![^>]*>|<(/?)([A-Za-z][A-Za-z0-9]*)([^>]*)>|[^<]+|<", RegexOptions.Singleline);
        private static readonly Regex Attribute = new Regex(@"([^\s=/]+)(?:\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+)))?");
        private static readonly HashSet<string> Empty = new HashSet<string> { "area", "base", "br", "col", "hr", "img", "input", "link", "meta", "param" };

        private Element documentElement;
        internal Element BodyElement { get; private set; }

        internal Document(WebBrowser engine) : base(engine, "#document")
        {
            Parse(string.Empty);
        }

        internal void Parse(string html)
        {
            Element root = new Element(engine, "html");
            Element body = new Element(engine, "body");
            root.Children.Add(body);
            // The open elements, from the head or body to the one that takes what comes next.
            List<Element> open = new List<Element> { body };
            // Unlike a browser's HTML parser, no end tag is implied here: in <p>a<p>b the second p
            // nests inside the first rather than following it.
            foreach (Match token in Token.Matches(html))
            {
                string name = token.Groups[2].Value.ToLowerInvariant();
                if (!token.Value.StartsWith("<") || token.Value == "<")
                    open.Last().Children.Add(new Element(engine, null, WebUtility.HtmlDecode(token.Value)));
                else if (name.Length == 0)
                    continue;
                else if (token.Groups[1].Value == "/")
                {
                    int index = open.FindLastIndex(element => element.Name == name);
                    if (name == "head")
                        open = new List<Element> { body };
                    else if (index > 0)
                        open.RemoveRange(index, open.Count - index);
                }
                else if (name == "html" || name == "body")
                {
                    ReadAttributes(name == "html" ? root : body, token.Groups[3].Value);
                    open = new List<Element> { body };
                }
                else
                {
                    Element element = new Element(engine, name);
                    ReadAttributes(element, token.Groups[3].Value);
                    if (name == "head")
                    {
                        root.Children.Insert(0, element);
                        open = new List<Element> { element };
                        continue;
                    }
                    open.Last().Children.Add(element);
                    // This void list lacks some of HTML's, such as wbr, embed, source and track. A
                    // trailing slash also closes any element here, where a browser ignores it on
                    // non-void ones, so <div/> opens a div in a browser but not here.
                    if (!Empty.Contains(name) && !token.Groups[3].Value.EndsWith("/"))
                        open.Add(element);
                }
            }
            documentElement = root;
            BodyElement = body;
            Children = new List<Element> { root };
        }

        private static void ReadAttributes(Element element, string text)
        {
            foreach (Match attribute in Attribute.Matches(text))
            {
                Group value = attribute.Groups[2].Success ? attribute.Groups[2] : attribute.Groups[3].Success ? attribute.Groups[3] : attribute.Groups[4];
                // A repeated attribute keeps its last value here, where a browser keeps the first.
                element.Attributes[attribute.Groups[1].Value] = WebUtility.HtmlDecode(value.Value);
            }
        }

        public IElement DocumentElement => documentElement;
        public IElement Body => BodyElement;

        public event EventHandler LoadStopped;

        public IAttribute CreateAttribute(string name) => throw new NotImplementedException();
        public IElement CreateElement(string tagName) => throw new NotImplementedException();
        public IElement GetElement(int x, int y) => throw new NotImplementedException();
        public IElement GetElementById(string id) => throw new NotImplementedException();
        public string InvokeScript(string script) => throw new NotImplementedException();
        public void Write(string text) => throw new NotImplementedException();
        public IElement Active => throw new NotImplementedException();
        public string ActiveLinkColor { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IElementCollection Anchors => throw new NotImplementedException();
        public IElementCollection Applets => throw new NotImplementedException();
        public string BackColor { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Background { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Charset { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Cookie { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IDocumentType DocType => throw new NotImplementedException();
        public string Domain => throw new NotImplementedException();
        public string ForeColor { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IElementCollection Forms => throw new NotImplementedException();
        public IElementCollection Images => throw new NotImplementedException();
        public IDOMImplementation Implementation => throw new NotImplementedException();
        public string LinkColor { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IElementCollection Links => throw new NotImplementedException();
        public IStylesheetList Stylesheets => throw new NotImplementedException();
        public string Title { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Url => throw new NotImplementedException();
        public string VisitedLinkColor { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IWindow Window => throw new NotImplementedException();
    }
}
