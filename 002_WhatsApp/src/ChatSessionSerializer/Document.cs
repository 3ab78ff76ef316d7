using System.Collections.Generic;
using System.Net;
using System.Text;

namespace ChatSessionSerializer
{
    /// <summary>
    /// A whole HTML page; ToString gives its text.
    /// </summary>
    public class Document
    {
        public Body HtmlBody { get; set; }

        public override string ToString()
        {
            return "<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\" />\n</head>\n" + HtmlBody + "\n</html>\n";
        }
    }

    public class Body
    {
        private readonly List<DivElement> _elements = new List<DivElement>();

        public void AddElement(DivElement element)
        {
            _elements.Add(element);
        }

        public override string ToString()
        {
            return "<body>" + string.Concat(_elements) + "</body>";
        }
    }

    /// <summary>
    /// An HTML element with an id, an inline style, encoded text content and child elements.
    /// </summary>
    public class Element
    {
        private readonly string _tagName;
        private readonly List<Element> _children = new List<Element>();
        private readonly Dictionary<string, string> _attributes = new Dictionary<string, string>();

        public Element(string tagName)
        {
            _tagName = tagName;
        }

        public string Content { get; set; }

        public void SetId(string id)
        {
            _attributes["id"] = id;
        }

        public void SetStyle(string css)
        {
            _attributes["style"] = css;
        }

        internal void SetAttribute(string name, string value)
        {
            _attributes[name] = value;
        }

        public void AddElement(Element element)
        {
            _children.Add(element);
        }

        public override string ToString()
        {
            var html = new StringBuilder("<" + _tagName);
            foreach (var attribute in _attributes)
            {
                html.Append(" " + attribute.Key + "=\"" + WebUtility.HtmlEncode(attribute.Value) + "\"");
            }
            html.Append(">");
            html.Append(WebUtility.HtmlEncode(Content));
            foreach (var child in _children)
            {
                html.Append(child);
            }
            return html.Append("</" + _tagName + ">").ToString();
        }
    }

    public class DivElement : Element
    {
        public DivElement() : base("div")
        {
        }
    }
}
