// Stand-in for the content platform's API: content types, references and the content repository.
using Castle.DynamicProxy;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.ServiceLocation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace EPiServer
{
    public interface IContentRepository
    {
        T Get<T>(ContentReference contentLink);
        ContentReference Save(IContent content, SaveAction action);
    }

    /// <summary>
    /// Keeps content in memory and hands out each item as a class proxy of its type, as the
    /// platform does.
    /// </summary>
    public class ContentRepository : IContentRepository
    {
        private static readonly ProxyGenerator _generator = new ProxyGenerator();
        private readonly Dictionary<int, IContent> _items = new Dictionary<int, IContent>();

        public T Get<T>(ContentReference contentLink)
        {
            IContent stored;
            lock (_items)
            {
                // An unknown id throws KeyNotFoundException in this stub; the platform throws
                // ContentNotFoundException.
                stored = _items[contentLink.ID];
            }
            var type = stored.GetType();
            type = ProxyUtil.IsProxyType(type) ? type.BaseType : type;
            return (T)CopyProperties(stored, _generator.CreateClassProxy(type), type);
        }

        public ContentReference Save(IContent content, SaveAction action)
        {
            lock (_items)
            {
                if (content.ContentLink == null || content.ContentLink.ID == 0)
                {
                    // In this stub, new content gets the highest stored id plus one, starting from
                    // 1; the platform's ids come from its database.
                    content.ContentLink = new ContentReference(_items.Keys.DefaultIfEmpty(0).Max() + 1);
                }
                _items[content.ContentLink.ID] = content;
            }
            return content.ContentLink;
        }

        private static object CopyProperties(object source, object target, Type type)
        {
            foreach (var property in type.GetProperties().Where(item => item.CanRead && item.CanWrite && item.GetIndexParameters().Length == 0))
            {
                property.SetValue(target, property.GetValue(source));
            }
            return target;
        }
    }
}

namespace EPiServer.Core
{
    public class ContentReference
    {
        public ContentReference(int id)
        {
            ID = id;
        }

        public int ID { get; set; }
    }

    public class PageReference : ContentReference
    {
        public PageReference(int id) : base(id)
        {
        }
    }

    public interface IContent
    {
        string Name { get; set; }
        ContentReference ContentLink { get; set; }
    }

    public class PropertyData
    {
        public Type PropertyValueType { get; set; }
        public object Value { get; set; }
    }

    public class PageData : IContent
    {
        public virtual string Name { get; set; }
        public virtual ContentReference ContentLink { get; set; }

        /// <summary>
        /// The page's segment in its URL; empty for the start page.
        /// </summary>
        public virtual string URLSegment { get; set; }

        /// <summary>
        /// The page's properties, read from the public properties of its type.
        /// </summary>
        public IEnumerable<PropertyData> Property
        {
            get
            {
                return GetType().GetProperties().Where(item => item.Name != "Property" && item.GetIndexParameters().Length == 0)
                    .Select(item => new PropertyData { PropertyValueType = item.PropertyType, Value = item.GetValue(this) }).ToList();
            }
        }
    }

    public class BlockData : IContent
    {
        public virtual string Name { get; set; }
        public virtual ContentReference ContentLink { get; set; }

        public virtual object CreateWritableClone()
        {
            return MemberwiseClone();
        }
    }

    public class ContentArea
    {
        public IList<ContentAreaItem> Items { get; set; } = new List<ContentAreaItem>();
    }

    public class ContentAreaItem
    {
        public ContentReference ContentLink { get; set; }

        public IContent GetContent()
        {
            return ServiceLocator.Current.GetInstance<IContentRepository>().Get<IContent>(ContentLink);
        }
    }

    public class XhtmlString : IHtmlString
    {
        private readonly string _html;

        public XhtmlString(string html)
        {
            _html = html;
        }

        public string ToHtmlString()
        {
            return _html;
        }

        public override string ToString()
        {
            return _html;
        }
    }
}

namespace EPiServer.DataAccess
{
    public enum SaveAction
    {
        Publish
    }
}

namespace EPiServer.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ContentTypeAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public string GUID { get; set; }
        public string Description { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ImageUrlAttribute : Attribute
    {
        public ImageUrlAttribute(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
