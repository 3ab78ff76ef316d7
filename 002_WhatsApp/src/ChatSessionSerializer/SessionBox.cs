using System;

namespace ChatSessionSerializer
{
    /// <summary>
    /// One message: time and sender above its content, on the right for one's own messages, on the
    /// left for others' and centred for notices (FromMe null).
    /// </summary>
    public class SessionBox : IChatElement
    {
        public string SessionTime { get; set; }
        public string Sender { get; set; }
        public bool? FromMe { get; set; }
        public IChatElement Content { get; set; }

        public Element GetElement()
        {
            var box = new DivElement();
            box.SetStyle("margin: 10px 0; text-align: " + (FromMe == null ? "center" : FromMe.Value ? "right" : "left") + ";");
            var header = new DivElement { Content = SessionTime + " " + Sender };
            header.SetStyle("color: rgb(153, 153, 153); font-size: 12px;");
            box.AddElement(header);
            if (Content != null)
            {
                box.AddElement(Content.GetElement());
            }
            return box;
        }
    }

    public class TextSession : IChatElement
    {
        public string Text { get; set; }
        /// <summary>The text colour, a brush whose text is #AARRGGBB; black when not set.</summary>
        public object Forground { get; set; }

        public Element GetElement()
        {
            var text = new DivElement { Content = Text };
            text.SetStyle("color: #" + (Forground == null ? "000000" : Forground.ToString().Substring(3)) + "; white-space: pre-wrap;");
            return text;
        }
    }

    public class ImageSession : IChatElement
    {
        private readonly string _imagePath;

        public ImageSession(string imagePath)
        {
            _imagePath = imagePath;
        }

        public Element GetElement()
        {
            var image = new Element("img");
            image.SetAttribute("src", HtmlPath.From(_imagePath));
            image.SetStyle("max-width: 240px;");
            return image;
        }
    }

    public class AudioSession : IChatElement
    {
        private readonly string _duration;
        private readonly string _direction;

        /// <summary>The second argument is not shown; callers pass null.</summary>
        public AudioSession(string duration, string second, string direction)
        {
            _duration = duration;
            _direction = direction;
        }

        public Element GetElement()
        {
            return HtmlPath.Block("[Audio] " + _duration, _direction);
        }
    }

    public class VideoSession : FileSession
    {
        public VideoSession(string fileName, string size, string direction) : base("[Video] ", fileName, size, direction)
        {
        }
    }

    public class FileSession : IChatElement
    {
        private readonly string _text;
        private readonly string _direction;

        public FileSession(string fileName, string size, string direction) : this("[File] ", fileName, size, direction)
        {
        }

        protected FileSession(string kind, string fileName, string size, string direction)
        {
            _text = kind + fileName + " (" + size + ")";
            _direction = direction;
        }

        public Element GetElement()
        {
            return HtmlPath.Block(_text, _direction);
        }
    }

    public class LocationSession : IChatElement
    {
        private readonly string _content;
        private readonly string _thumbPath;
        private readonly string _direction;

        public LocationSession(string content, string thumbPath, string direction)
        {
            _content = content;
            _thumbPath = thumbPath;
            _direction = direction;
        }

        public Element GetElement()
        {
            var location = HtmlPath.Block("[Location] " + _content, _direction);
            if (!string.IsNullOrEmpty(_thumbPath))
            {
                location.AddElement(new ImageSession(_thumbPath).GetElement());
            }
            return location;
        }
    }

    public class VCardSession : IChatElement
    {
        private readonly string _text;
        private readonly string _direction;

        public VCardSession(string name, string description, string direction, string typeString)
        {
            _text = "[" + (typeString ?? "Contact") + "] " + name + " " + description;
            _direction = direction;
        }

        public Element GetElement()
        {
            return HtmlPath.Block(_text, _direction);
        }
    }

    /// <summary>A centred notice such as a call or a group change.</summary>
    public class NotifySession : IChatElement
    {
        public string Text { get; set; }

        public Element GetElement()
        {
            var notice = new DivElement { Content = Text };
            notice.SetStyle("color: rgb(153, 153, 153); text-align: center;");
            return notice;
        }
    }

    internal static class HtmlPath
    {
        /// <summary>A local file as a link a browser opens; anything that is not a local file gives no link.</summary>
        public static string From(string path)
        {
            if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
            {
                return "";
            }
            return new Uri(System.IO.Path.GetFullPath(path)).AbsoluteUri;
        }

        public static Element Block(string text, string direction)
        {
            var block = new DivElement { Content = text };
            block.SetStyle("text-align: " + direction + ";");
            return block;
        }
    }
}
