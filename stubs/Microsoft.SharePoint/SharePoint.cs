// Stand-in for the SharePoint server object model, which needs SharePoint Server and its farm and
// can't run here. It serves a site from a local XML file, one element per class (Web, ContentType,
// Feature, List, Item), and holds only the members that SharePointHarvester calls, plus a name or
// title on each class so that a caller can tell what it was handed. It is read-only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The template a list is based on
    /// </summary>
    public enum SPListTemplateType
    {
        InvalidType,
        GenericList,
        DocumentLibrary,
        WebPageLibrary
    }

    /// <summary>
    /// A site, loaded from the XML file at its url; its root element is the root web
    /// </summary>
    public class SPSite : IDisposable
    {
        private XElement _rootWeb;

        public SPSite(string url)
        {
            _rootWeb = XDocument.Load(url).Root;
        }

        public SPWeb OpenWeb()
        {
            return new SPWeb(_rootWeb);
        }

        /// <summary>
        /// Frees nothing: the site is held in memory.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A web: a Web element
    /// </summary>
    public class SPWeb : IDisposable
    {
        private XElement _element;
        private bool _disposed;

        internal SPWeb(XElement element)
        {
            _element = element;
        }

        public string Title
        {
            get { return (string)_element.Attribute("Title"); }
        }

        public IEnumerable<SPWeb> Webs
        {
            get
            {
                ObjectDisposedException.ThrowIf(_disposed, this);
                return _element.Elements("Web").Select(e => new SPWeb(e));
            }
        }

        public IEnumerable<SPContentType> ContentTypes
        {
            get { return _element.Elements("ContentType").Select(e => new SPContentType((string)e.Attribute("Name"))); }
        }

        public IEnumerable<SPFeature> Features
        {
            get { return _element.Elements("Feature").Select(e => new SPFeature(Guid.Parse((string)e.Attribute("DefinitionId")))); }
        }

        public IEnumerable<SPList> Lists
        {
            get { return _element.Elements("List").Select(e => new SPList(e)); }
        }

        /// <summary>
        /// Closes the web: its sub webs can no longer be listed.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
        }
    }

    /// <summary>
    /// A list: a List element
    /// </summary>
    public class SPList
    {
        private XElement _element;

        internal SPList(XElement element)
        {
            _element = element;
        }

        public string Title
        {
            get { return (string)_element.Attribute("Title"); }
        }

        public SPListTemplateType BaseTemplate
        {
            get { return Enum.Parse<SPListTemplateType>((string)_element.Attribute("BaseTemplate")); }
        }

        public IEnumerable<SPListItem> Items
        {
            get { return _element.Elements("Item").Select(e => new SPListItem(e)); }
        }
    }

    /// <summary>
    /// A list item: an Item element
    /// </summary>
    public class SPListItem
    {
        private XElement _element;

        internal SPListItem(XElement element)
        {
            _element = element;
        }

        public string Title
        {
            get { return (string)_element.Attribute("Title"); }
        }

        /// <summary>
        /// The file named by the File attribute, or null where the item has none
        /// </summary>
        public SPFile File
        {
            get
            {
                string name = (string)_element.Attribute("File");
                return name == null ? null : new SPFile(name);
            }
        }
    }

    /// <summary>
    /// The file of a list item
    /// </summary>
    public class SPFile
    {
        private string _name;

        internal SPFile(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }

    /// <summary>
    /// A feature activated on a web
    /// </summary>
    public class SPFeature
    {
        private Guid _definitionId;

        internal SPFeature(Guid definitionId)
        {
            _definitionId = definitionId;
        }

        public Guid DefinitionId
        {
            get { return _definitionId; }
        }
    }

    /// <summary>
    /// A content type of a web
    /// </summary>
    public class SPContentType
    {
        private string _name;

        internal SPContentType(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }
}
