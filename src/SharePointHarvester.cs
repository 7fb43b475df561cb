using System;
using System.Collections.Generic;
using System.Collections;
using Microsoft.SharePoint;

namespace SharePointHarvester.Events
{
    public delegate void WebFoundHandler(object sender, WebFoundArg e);
    public class WebFoundArg : EventArgs
    {
        public SPWeb _spWeb;
        public WebFoundArg(SPWeb webFound)
        {
            _spWeb = webFound;
        }
    }
    public delegate void ListFoundHandler(object sender, ListFoundEventArg e);
    /// <summary>
    /// Event Argument passed to the ListFoundHandler
    /// </summary>
    public class ListFoundEventArg  : EventArgs
    {
        public SPWeb _spWeb;
        public SPList _list;
        public ListFoundEventArg(SPWeb webFound, SPList list)
        {
            _spWeb = webFound;
            _list = list;
        }
    }

    public delegate void ListItemFoundHandler(object sender, ListItemFoundEventArg e);
    /// <summary>
    /// Event Argument passed to the ListItemFoundHandler
    /// </summary>
    public class ListItemFoundEventArg : EventArgs
    {
        public SPWeb _spWeb;
        public SPList _list;
        public SPListItem _item;
        /// <summary>
        /// Stays null for plain item events and is set only for FileFound events.
        /// </summary>
        public SPFile _file = null;
        public ListItemFoundEventArg(SPWeb webFound, SPList list, SPListItem item)
        {
            _spWeb = webFound;
            _list = list;
            _item = item;
        }

        public ListItemFoundEventArg(SPWeb webFound, SPList list, SPListItem item, SPFile file)
        {
            _spWeb = webFound;
            _list = list;
            _item = item;
            _file = file;
        }
    }

    public delegate void FeatureFoundHandler(object sender, FeatureFoundEventArg e);
    /// <summary>
    /// Event Arguments passed to the FeatureFoundHandler
    /// </summary>
    public class FeatureFoundEventArg : EventArgs
    {
        public SPWeb _spWeb;
        public SPFeature _feature;
        public FeatureFoundEventArg(SPWeb webFound, SPFeature feature)
        {
            _spWeb = webFound;
            _feature = feature;
        }
    }

    public delegate void ContentTypeFoundHandler(object sender, ContentTypeFoundEventArg e);
    /// <summary>
    /// Event Arguments passed to the ContentTypeFoundHandler
    /// </summary>
    public class ContentTypeFoundEventArg : EventArgs
    {
        public SPWeb _spWeb;
        public SPContentType _contentType;
        public ContentTypeFoundEventArg(SPWeb webFound, SPContentType contentType)
        {
            _spWeb = webFound;
            _contentType = contentType;
        }
    }
}

namespace SharePointHarvester
{
    using Events;
    /// <summary>
    /// Sharepoint harvester that will recursively harvest the webs, lists and list items
    /// </summary>
    public class SiteHarvester
    {
        private string _url;
        /// <summary>
        /// The field initializers are overwritten by every constructor. The default constructor
        /// passes false, so it is not recursive.
        /// </summary>
        private bool _recursive = true;
        private SPListTemplateType _listTemplateFilter = SPListTemplateType.InvalidType;


        #region Events

        public event WebFoundHandler WebFound;
        public event ContentTypeFoundHandler ContentTypeFound;
        public event FeatureFoundHandler FeatureFound;
 
        public event ListFoundHandler ListFound;
        public event ListItemFoundHandler ItemFound;
        /// <summary>
        /// Raised only for items in document and web page libraries. Those items also raise
        /// ItemFound.
        /// </summary>
        public event ListItemFoundHandler FileFound;
        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public SiteHarvester() : this("", false)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="url">The root url of the web to harvest</param>
        /// <param name="recusrsive">Indicates if the harvest needs to be done recursively or content item only</param>
        public SiteHarvester(string url, bool recusrsive) : this(url, recusrsive, SPListTemplateType.InvalidType)
        {
        }

        /// <summary>
        /// InvalidType as the template type disables list filtering.
        /// </summary>
        public SiteHarvester(string url, bool recusrsive, SPListTemplateType listTemplateType)
        {
            _url = url;
            _recursive = recusrsive;
            _listTemplateFilter = listTemplateType;
        }
        #endregion

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public bool Recursive
        {
            get { return _recursive; }
            set { _recursive = value; }
        }

        public SPListTemplateType ListTemplateFilter
        {
            get { return _listTemplateFilter; }
            set { _listTemplateFilter = value; }
        }

        
        /// <summary>
        /// Enumerates the root web and, when recursive, its sub webs
        /// </summary>
        public IEnumerable<SPWeb> GetNextWeb(SPWeb rootWeb)
        {
            // This is an iterator, so nothing here runs until the caller starts enumerating. A new
            // SPSite is opened on each call, including each nested call for a sub-web, and it
            // stays open until that level finishes.
            using (SPSite newSite = new SPSite(_url))
            {

                if (rootWeb == null)
                {
                    rootWeb = newSite.OpenWeb();
                }
                // The web passed in is disposed when this level ends, even if the caller supplied
                // it. Callers must not use it after the enumeration completes.
                using (SPWeb web = rootWeb)
                {
                    yield return rootWeb;

                    if (_recursive)
                    {
                        foreach (SPWeb w in rootWeb.Webs)
                        {
                            using (SPWeb subWeb = w)
                            {
                                // Recursing with the sub-web yields that web first and then its
                                // descendants, so the order is depth-first with parents before
                                // children.
                                foreach (SPWeb subSubWeb in GetNextWeb(w))
                                {
                                    // Each yielded web is disposed by the level that opened it,
                                    // once the caller has moved past it and its sub webs. Copy
                                    // whatever you need from it inside the loop body.
                                    yield return subSubWeb;
                                }
                            }
                        }
                    }
                }
            }
        }

        
        public void RunHarvester() 
        {
            
            // Url must be set to a reachable site before running, because the default constructor
            // leaves it empty. The root web is disposed when the harvest returns.
            using (SPSite webSite = new SPSite(_url))
            using (SPWeb rootWeb = webSite.OpenWeb())
            {
                HarvestWeb(rootWeb);
            }
        }

        protected void HarvestWeb(SPWeb webToHarvest)
        {

            // A null web is ignored, so recursion stops here without raising any event.
            if (webToHarvest != null)
            {
                
                ProcesWeb(webToHarvest);
                if (_recursive)
                {
                    // Each sub-web is disposed after its whole subtree has been harvested.
                    // Handlers must not hold on to a web past their own call.
                    foreach (SPWeb w in webToHarvest.Webs)
                    {
                        using (SPWeb web = w)
                        {
                            HarvestWeb(w);
                        }
                    }
                    
                }
                
            }
 
        }
        /// <summary>
        /// Call the necessary processes to retrieve the web items
        /// </summary>
        /// <param name="webToHarvest"></param>
        protected void ProcesWeb(SPWeb webToHarvest)
        {
            // OnWebFound runs whether or not WebFound has subscribers. The other overridables only
            // run while their matching event has a subscriber.
            if (this.WebFound != null)
            {
                WebFound(this, new WebFoundArg(webToHarvest));
            }
            OnWebFound(webToHarvest);

            // Content types, then features, then lists are reported for each web before any
            // sub-web is visited.
            FindContentTypes(webToHarvest);
            FindFeatures(webToHarvest);
            FindLists(webToHarvest);
        }


        /// <summary>
        /// Fires the Content Type Found event
        /// </summary>
        /// <param name="webToHarvest"></param>
        protected void FindContentTypes(SPWeb webToHarvest)
        {
            // With no ContentTypeFound subscriber, OnContentTypeFound is never called, even in a
            // subclass that overrides it.
            if (ContentTypeFound != null)
            {
                foreach (SPContentType contentType in webToHarvest.ContentTypes)
                {
                    ContentTypeFound(this, new ContentTypeFoundEventArg(webToHarvest, contentType));
                    OnContentTypeFound(webToHarvest, contentType);
                }

            }
        }

        /// <summary>
        /// Fires the Feature Found Event
        /// </summary>
        /// <param name="webToHarvest"></param>
        protected void FindFeatures(SPWeb webToHarvest)
        {
            // With no FeatureFound subscriber, OnFeatureFound is never called, even in a subclass
            // that overrides it.
            if (FeatureFound != null) 
            {
                foreach (SPFeature feature in webToHarvest.Features)
                {
                    FeatureFound(this, new FeatureFoundEventArg(webToHarvest, feature));
                    OnFeatureFound(webToHarvest, feature);
                }
            }
        }
        /// <summary>
        /// Fires the list found event
        /// </summary>
        /// <param name="webToHarvest"></param>
        protected void FindLists(SPWeb webToHarvest)
        {
            // Without a ListFound subscriber, lists are skipped entirely. That means no list, item
            // or file overridables run and no item or file events fire.
            if (this.ListFound != null)
            {
                foreach (SPList list in webToHarvest.Lists)
                {
                    ProcessListFound(webToHarvest, list);
                }
            }
        }

        private void ProcessListFound(SPWeb webToHarvest, SPList list)
        {
            // InvalidType means no filter, so every list passes. Any other value admits only lists
            // whose BaseTemplate matches it exactly.
            if (list.BaseTemplate == _listTemplateFilter || _listTemplateFilter == SPListTemplateType.InvalidType)
            {
                ListFound(this, new ListFoundEventArg(webToHarvest, list));
                // The overridable receives the filter value rather than the list's own template,
                // so it gets InvalidType when no filter is set.
                OnListFound(webToHarvest, list, _listTemplateFilter);

                // Items are only read when a per-item or per-file subscriber exists. This keeps
                // list.Items from being loaded for nothing.
                if (this.FileFound != null || this.ItemFound != null)
                {
                    FindItems(webToHarvest, list);
                }
            }
        }
    
        private void FindItems(SPWeb webToHarvest, SPList list)
        {
            // Files are reported only for document and web page libraries. Items in those
            // libraries also come through ItemFound below, so they arrive twice when both events
            // have subscribers.
            if (this.FileFound != null)
            {
                if (list.BaseTemplate == SPListTemplateType.DocumentLibrary ||
                    list.BaseTemplate == SPListTemplateType.WebPageLibrary)
                {
                    foreach (SPListItem item in list.Items)
                    {
                        FileFound(this, new ListItemFoundEventArg(webToHarvest, list, item, item.File));
                        OnFileFound(webToHarvest, list, item, item.File);
                    }
                }
            }
            if (this.ItemFound != null)
            {
                // list.Items is enumerated a second time here, separately from the file pass
                // above.
                foreach (SPListItem item in list.Items)
                {
                    ItemFound(this, new ListItemFoundEventArg(webToHarvest, list, item));
                    OnListItemFound(webToHarvest, list, item);
                }
            }
        }

        #region .: Overridables :.

        /// <summary>
        /// Overridable for web found
        /// </summary>
        /// <param name="web"></param>
        protected virtual void OnWebFound(SPWeb web) 
        { 
        }

        /// <summary>
        /// Overridable event for content type found
        /// </summary>
        /// <param name="web"></param>
        /// <param name="contentType"></param>
        protected virtual void OnContentTypeFound(SPWeb web, SPContentType contentType)
        {
        }

        /// <summary>
        /// Overridable event for feature found
        /// </summary>
        /// <param name="web"></param>
        /// <param name="feature"></param>
        protected virtual void OnFeatureFound(SPWeb web, SPFeature feature)
        {
        }

        /// <summary>
        /// Overridable event for list found
        /// </summary>
        /// <param name="web"></param>
        /// <param name="list"></param>
        /// <param name="listTemplateType"></param>
        protected virtual void OnListFound(SPWeb web, SPList list, SPListTemplateType listTemplateType)
        {
        }

        /// <summary>
        /// Overridable event for list item found
        /// </summary>
        /// <param name="web"></param>
        /// <param name="list"></param>
        /// <param name="item"></param>
        protected virtual void OnListItemFound(SPWeb web, SPList list, SPListItem item)
        {
        }

        /// <summary>
        /// Overridable event for file found
        /// </summary>
        /// <param name="web"></param>
        /// <param name="list"></param>
        /// <param name="item"></param>
        /// <param name="file"></param>
        protected virtual void OnFileFound(SPWeb web, SPList list, SPListItem item, SPFile file)
        {
        }
        #endregion
    }
}
