// Stands in for the Windows Runtime XML DOM and toast notifications (Windows.Data.Xml.Dom,
// Windows.UI.Notifications). The DOM is backed by System.Xml; toasts are kept by the notifier and
// not shown, as there is no action center here.
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;

namespace Windows.Data.Xml.Dom
{
    public interface IXmlNode
    {
        object NodeValue { get; set; }
        XmlNamedNodeMap Attributes { get; }
        IXmlNode AppendChild(IXmlNode newChild);
        IXmlNode SelectSingleNode(string xpath);
        string GetXml();
    }

    public class XmlNode : IXmlNode
    {
        internal readonly global::System.Xml.XmlNode Node;

        internal XmlNode(global::System.Xml.XmlNode node)
        {
            Node = node;
        }

        internal static XmlNode Wrap(global::System.Xml.XmlNode node)
        {
            switch (node)
            {
                case null: return null;
                case global::System.Xml.XmlAttribute attribute: return new XmlAttribute(attribute);
                case global::System.Xml.XmlElement element: return new XmlElement(element);
                case global::System.Xml.XmlText text: return new XmlText(text);
                default: return new XmlNode(node);
            }
        }

        public object NodeValue
        {
            get => Node.Value;
            set => Node.Value = value?.ToString();
        }

        public XmlNamedNodeMap Attributes => Node.Attributes == null ? null : new XmlNamedNodeMap(Node.Attributes);

        public IXmlNode AppendChild(IXmlNode newChild) => Wrap(Node.AppendChild(((XmlNode)newChild).Node));

        public IXmlNode SelectSingleNode(string xpath) => Wrap(Node.SelectSingleNode(xpath));

        public string GetXml() => Node.OuterXml;
    }

    public sealed class XmlElement : XmlNode
    {
        internal XmlElement(global::System.Xml.XmlElement element) : base(element)
        {
        }
    }

    public sealed class XmlText : XmlNode
    {
        internal XmlText(global::System.Xml.XmlText text) : base(text)
        {
        }
    }

    public sealed class XmlAttribute : XmlNode
    {
        internal XmlAttribute(global::System.Xml.XmlAttribute attribute) : base(attribute)
        {
        }

        public string Value
        {
            get => Node.Value;
            set => Node.Value = value;
        }
    }

    public sealed class XmlNamedNodeMap
    {
        private readonly global::System.Xml.XmlAttributeCollection _attributes;

        internal XmlNamedNodeMap(global::System.Xml.XmlAttributeCollection attributes)
        {
            _attributes = attributes;
        }

        public IXmlNode GetNamedItem(string name) => XmlNode.Wrap(_attributes.GetNamedItem(name));

        public IXmlNode SetNamedItem(IXmlNode node) => XmlNode.Wrap(_attributes.SetNamedItem(((XmlNode)node).Node));
    }

    public sealed class XmlNodeList
    {
        private readonly global::System.Xml.XmlNodeList _nodes;

        internal XmlNodeList(global::System.Xml.XmlNodeList nodes)
        {
            _nodes = nodes;
        }

        public int Count => _nodes.Count;
        public IXmlNode this[int index] => XmlNode.Wrap(_nodes[index]);
    }

    public sealed class XmlDocument : IXmlNode
    {
        internal readonly global::System.Xml.XmlDocument Document = new global::System.Xml.XmlDocument();

        public void LoadXml(string xml) => Document.LoadXml(xml);

        public object NodeValue { get => null; set { } }
        public XmlNamedNodeMap Attributes => null;
        public IXmlNode AppendChild(IXmlNode newChild) => XmlNode.Wrap(Document.AppendChild(((XmlNode)newChild).Node));
        public IXmlNode SelectSingleNode(string xpath) => XmlNode.Wrap(Document.SelectSingleNode(xpath));
        public string GetXml() => Document.OuterXml;

        public XmlAttribute CreateAttribute(string name) => new XmlAttribute(Document.CreateAttribute(name));
        public XmlText CreateTextNode(string data) => new XmlText(Document.CreateTextNode(data));
        public XmlNodeList GetElementsByTagName(string tagName) => new XmlNodeList(Document.GetElementsByTagName(tagName));
    }
}

namespace Windows.UI.Notifications
{
    using Windows.Data.Xml.Dom;

    public enum ToastTemplateType
    {
        ToastImageAndText01 = 0,
        ToastImageAndText02 = 1,
        ToastText01 = 4,
        ToastText02 = 5
    }

    public enum ToastDismissalReason
    {
        UserCanceled = 0,
        ApplicationHidden = 1,
        TimedOut = 2
    }

    public sealed class ToastActivatedEventArgs
    {
        public string Arguments { get; internal set; }
    }

    public sealed class ToastDismissedEventArgs
    {
        public ToastDismissalReason Reason { get; internal set; }
    }

    public sealed class ToastFailedEventArgs
    {
        public Exception ErrorCode { get; internal set; }
    }

    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
            Content = content;
        }

        public XmlDocument Content { get; }
        public DateTimeOffset? ExpirationTime { get; set; }

        public event TypedEventHandler<ToastNotification, object> Activated;
        public event TypedEventHandler<ToastNotification, ToastDismissedEventArgs> Dismissed;
        public event TypedEventHandler<ToastNotification, ToastFailedEventArgs> Failed;
    }

    public sealed class ScheduledToastNotification
    {
        public ScheduledToastNotification(XmlDocument content, DateTimeOffset deliveryTime)
        {
            Content = content;
            DeliveryTime = deliveryTime;
        }

        public XmlDocument Content { get; }
        public DateTimeOffset DeliveryTime { get; }
        public string Id { get; set; }
    }

    /// <summary>
    /// Keeps the toasts it is given: the shown ones and the schedule.
    /// </summary>
    public sealed class ToastNotifier
    {
        private readonly List<ScheduledToastNotification> _scheduled = new List<ScheduledToastNotification>();
        private readonly List<ToastNotification> _shown = new List<ToastNotification>();

        public void Show(ToastNotification notification)
        {
            lock (_shown) _shown.Add(notification);
        }

        public void AddToSchedule(ScheduledToastNotification scheduledToast)
        {
            lock (_scheduled) _scheduled.Add(scheduledToast);
        }

        public void RemoveFromSchedule(ScheduledToastNotification scheduledToast)
        {
            lock (_scheduled) _scheduled.Remove(scheduledToast);
        }

        public IReadOnlyList<ScheduledToastNotification> GetScheduledToastNotifications()
        {
            lock (_scheduled) return _scheduled.ToList();
        }
    }

    public static class ToastNotificationManager
    {
        private static readonly Dictionary<string, ToastNotifier> Notifiers = new Dictionary<string, ToastNotifier>();

        public static ToastNotifier CreateToastNotifier() => CreateToastNotifier(string.Empty);

        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            lock (Notifiers)
            {
                if (!Notifiers.TryGetValue(applicationId, out var notifier))
                {
                    Notifiers[applicationId] = notifier = new ToastNotifier();
                }
                return notifier;
            }
        }

        /// <summary>
        /// The template's toast XML: one image and as many text lines as its name says.
        /// </summary>
        public static XmlDocument GetTemplateContent(ToastTemplateType type)
        {
            var texts = type == ToastTemplateType.ToastImageAndText02 || type == ToastTemplateType.ToastText02 ? 2 : 1;
            var image = type == ToastTemplateType.ToastImageAndText01 || type == ToastTemplateType.ToastImageAndText02
                ? "<image id=\"1\" src=\"\"/>" : string.Empty;
            var document = new XmlDocument();
            document.LoadXml($"<toast><visual><binding template=\"{type}\">{image}" +
                string.Concat(Enumerable.Range(1, texts).Select(i => $"<text id=\"{i}\"></text>")) + "</binding></visual></toast>");
            return document;
        }
    }
}
