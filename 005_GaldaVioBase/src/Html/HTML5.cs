using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;

namespace GaldaVio.Base
{
    /// <summary>
    /// Builds an HTML5 document or fragment as a tree of elements, then writes it. Elements are
    /// opened and closed like a stack: OpenElement's result closes the innermost open element when
    /// disposed, AddAttribute sets an attribute of the innermost open element (a second value for
    /// the same name replaces the first), and AddValue/AddElement add children to it. Text and
    /// attribute values are HTML-encoded; the content of script and style is written as given.
    /// </summary>
    public class HTML5
    {
        /// <summary>Elements written without an end tag.</summary>
        private static readonly HashSet<string> VoidElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "source", "track", "wbr"
        };

        /// <summary>Elements whose text content is not HTML (it is written unencoded).</summary>
        private static readonly HashSet<string> RawTextElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "script", "style"
        };

        public class Attribute
        {
            private string name;
            private string value;
            private bool valueNotToBeEncoded;

            public Attribute(string name, string value, bool valueNotToBeEncoded = false)
            {
                this.name = name;
                this.value = value;
                this.valueNotToBeEncoded = valueNotToBeEncoded;
            }

            internal string Name { get { return name; } }

            internal void Write(TextWriter textWriter)
            {
                textWriter.Write(" ");
                textWriter.Write(name);
                if (value != null)
                {
                    textWriter.Write("=\"");
                    textWriter.Write(valueNotToBeEncoded ? value : HttpUtility.HtmlEncode(value));
                    textWriter.Write("\"");
                }
            }
        }

        /// <summary>
        /// Collects the lines of a script; without white space the lines are trimmed and written
        /// one after the other.
        /// </summary>
        public class JavascriptBuilder
        {
            private bool addWhiteSpace;
            private StringBuilder script = new StringBuilder();
            private StringWriter writer;

            public JavascriptBuilder(bool addWhiteSpace)
            {
                this.addWhiteSpace = addWhiteSpace;
                this.writer = new StringWriter(script);
            }

            public void AddLine(string line)
            {
                if (addWhiteSpace)
                {
                    writer.WriteLine(line);
                }
                else
                {
                    writer.Write(line.Trim());
                }
            }

            /// <summary>Writes straight into the script, after the lines added so far.</summary>
            public TextWriter GetTextWriter()
            {
                return writer;
            }

            public override string ToString()
            {
                writer.Flush();
                return script.ToString();
            }
        }

        private abstract class Node
        {
            public abstract void Write(TextWriter textWriter, bool addWhiteSpace, int depth);
        }

        private class TextNode : Node
        {
            private string text;
            private bool notToBeEncoded;

            public TextNode(string text, bool notToBeEncoded)
            {
                this.text = text;
                this.notToBeEncoded = notToBeEncoded;
            }

            public override void Write(TextWriter textWriter, bool addWhiteSpace, int depth)
            {
                textWriter.Write(notToBeEncoded ? text : HttpUtility.HtmlEncode(text));
            }
        }

        private class Element : Node
        {
            private string name;
            private List<Attribute> attributes = new List<Attribute>();
            private List<Node> children = new List<Node>();

            public Element(string name, Attribute[] attributes)
            {
                this.name = name;
                if (attributes != null)
                {
                    foreach (Attribute attribute in attributes)
                    {
                        SetAttribute(attribute);
                    }
                }
            }

            public string Name { get { return name; } }
            public List<Node> Children { get { return children; } }

            public void SetAttribute(Attribute attribute)
            {
                for (int i = 0; i < attributes.Count; i++)
                {
                    if (string.Equals(attributes[i].Name, attribute.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        attributes[i] = attribute;
                        return;
                    }
                }
                attributes.Add(attribute);
            }

            public override void Write(TextWriter textWriter, bool addWhiteSpace, int depth)
            {
                if (addWhiteSpace)
                {
                    textWriter.WriteLine();
                    textWriter.Write(new string(' ', depth * 2));
                }
                textWriter.Write("<");
                textWriter.Write(name);
                foreach (Attribute attribute in attributes)
                {
                    attribute.Write(textWriter);
                }
                textWriter.Write(">");
                if (VoidElements.Contains(name))
                {
                    return;
                }
                bool gotChildElements = false;
                foreach (Node child in children)
                {
                    child.Write(textWriter, addWhiteSpace, depth + 1);
                    gotChildElements |= child is Element;
                }
                if (addWhiteSpace && gotChildElements)
                {
                    textWriter.WriteLine();
                    textWriter.Write(new string(' ', depth * 2));
                }
                textWriter.Write("</");
                textWriter.Write(name);
                textWriter.Write(">");
            }
        }

        private class CloseOnDispose : IDisposable
        {
            private HTML5 html;

            public CloseOnDispose(HTML5 html)
            {
                this.html = html;
            }

            public void Dispose()
            {
                html.CloseElement();
            }
        }

        private List<Node> topLevel = new List<Node>();
        private Stack<Element> open = new Stack<Element>();

        private List<Node> CurrentChildren
        {
            get { return open.Count == 0 ? topLevel : open.Peek().Children; }
        }

        /// <summary>
        /// Opens an element; what is added next goes inside it until it is closed. Disposing the
        /// result closes the innermost open element.
        /// </summary>
        public IDisposable OpenElement(string name, params Attribute[] attributes)
        {
            Element element = new Element(name, attributes);
            CurrentChildren.Add(element);
            open.Push(element);
            return new CloseOnDispose(this);
        }

        public void CloseElement()
        {
            if (open.Count == 0)
            {
                throw new InvalidOperationException("No HTML element is open.");
            }
            open.Pop();
        }

        /// <summary>Adds an element with no content.</summary>
        public void AddElement(string name, params Attribute[] attributes)
        {
            CurrentChildren.Add(new Element(name, attributes));
        }

        /// <summary>Adds an element holding the text (encoded, except inside script and style).</summary>
        public void AddElement(string name, string content, params Attribute[] attributes)
        {
            Element element = new Element(name, attributes);
            if (!string.IsNullOrEmpty(content))
            {
                element.Children.Add(new TextNode(content, RawTextElements.Contains(name)));
            }
            CurrentChildren.Add(element);
        }

        /// <summary>Adds text (encoded) to the innermost open element.</summary>
        public void AddValue(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                CurrentChildren.Add(new TextNode(text, open.Count > 0 && RawTextElements.Contains(open.Peek().Name)));
            }
        }

        /// <summary>Adds markup that is already HTML, written as given.</summary>
        internal void AddHtml(string html)
        {
            if (!string.IsNullOrEmpty(html))
            {
                CurrentChildren.Add(new TextNode(html, true));
            }
        }

        /// <summary>Sets an attribute of the innermost open element, replacing one of the same name.</summary>
        public void AddAttribute(string name, string value)
        {
            if (open.Count == 0)
            {
                throw new InvalidOperationException("No HTML element is open for the attribute " + name + ".");
            }
            open.Peek().SetAttribute(new Attribute(name, value));
        }

        /// <summary>
        /// Writes what was built; a whole page starts with the HTML5 doctype. Elements still open
        /// are closed in the output.
        /// </summary>
        public void Render(TextWriter textWriter, bool includeDocType, bool addWhiteSpace)
        {
            if (includeDocType)
            {
                textWriter.Write("<!DOCTYPE html>");
            }
            foreach (Node node in topLevel)
            {
                node.Write(textWriter, addWhiteSpace, 0);
            }
            if (addWhiteSpace)
            {
                textWriter.WriteLine();
            }
        }
    }
}
