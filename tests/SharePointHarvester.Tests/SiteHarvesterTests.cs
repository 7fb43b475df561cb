/*
 * Checks SiteHarvester against a fixed sample site by subscribing to its events, or overriding its
 * protected On methods, and recording what they report. The expectations cover several behaviours.
 * Recursion yields a depth-first walk of the webs. A list template filter narrows ListFound. Items
 * and files are reported only while something handles ListFound, and FileFound fires only for
 * library items. GetNextWeb yields the same webs as WebFound.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using SharePointHarvester.Events;
using Xunit;

namespace SharePointHarvester.Tests
{
    /// <summary>
    /// Harvests stubs/sites/sample.xml through SiteHarvester
    /// </summary>
    public class SiteHarvesterTests
    {
        /// <summary>
        /// The sample is read from the test output directory, so it has to be copied there for
        /// these tests to run.
        /// </summary>
        private static readonly string _sample = Path.Combine(AppContext.BaseDirectory, "sample.xml");

        [Fact]
        public void WebFoundGivesEveryWebDepthFirstOrTheRootAloneWhenNotRecursive()
        {
            // Depth first: Team's child, Team Archive, comes before Team's sibling, Publishing.
            Assert.Equal(new[] { "Root", "Team", "Team Archive", "Publishing" }, FoundWebs(new SiteHarvester(_sample, true)));
            Assert.Equal(new[] { "Root" }, FoundWebs(new SiteHarvester(_sample, false)));

            // The parameterless constructor plus Url is expected to behave as non-recursive.
            SiteHarvester byDefault = new SiteHarvester();
            byDefault.Url = _sample;
            Assert.Equal(new[] { "Root" }, FoundWebs(byDefault));
        }

        [Fact]
        public void ContentTypeFoundAndFeatureFoundGiveEachWebsOwnWithThatWeb()
        {
            SiteHarvester harvester = new SiteHarvester(_sample, true);
            List<string> found = new List<string>();
            harvester.ContentTypeFound += (sender, e) => found.Add(e._spWeb.Title + ": " + e._contentType.Name);
            harvester.FeatureFound += (sender, e) => found.Add(e._spWeb.Title + ": " + e._feature.DefinitionId);
            harvester.RunHarvester();

            // Only Root entries are expected, with content types before features, so the sub webs
            // add none to the sample.
            Assert.Equal(new[] { "Root: Document", "Root: Item", "Root: 2f0b6e1c-8d4a-4c3e-9b7f-1a5d3e6c9f20" }, found);
        }

        [Fact]
        public void ListFoundHonoursTheFilterAndWithoutASubscriberNoItemOrFileFires()
        {
            // InvalidType acts as no filter and gives all three lists.
            Assert.Equal(new[] { "Shared Documents", "Tasks", "Site Pages" }, FoundLists(SPListTemplateType.InvalidType));
            Assert.Equal(new[] { "Site Pages" }, FoundLists(SPListTemplateType.WebPageLibrary));

            // Here ListFound has no subscriber, so the item and file handlers are expected never
            // to run.
            SiteHarvester harvester = new SiteHarvester(_sample, true);
            int fired = 0;
            harvester.ItemFound += (sender, e) => fired++;
            harvester.FileFound += (sender, e) => fired++;
            harvester.RunHarvester();
            Assert.Equal(0, fired);
        }

        [Fact]
        public void ItemFoundGivesEveryItemAndFileFoundOnlyLibraryItemsWithTheirFiles()
        {
            SiteHarvester itemHarvester = new SiteHarvester(_sample, true);
            List<ListItemFoundEventArg> items = new List<ListItemFoundEventArg>();
            // The empty handler is required: without a ListFound subscriber, neither ItemFound nor
            // FileFound fires.
            itemHarvester.ListFound += (sender, e) => { };
            itemHarvester.ItemFound += (sender, e) => items.Add(e);
            itemHarvester.RunHarvester();

            SiteHarvester fileHarvester = new SiteHarvester(_sample, true);
            List<string> files = new List<string>();
            fileHarvester.ListFound += (sender, e) => { };
            fileHarvester.FileFound += (sender, e) => files.Add(e._list.Title + ": " + e._item.Title + ", " + e._file.Name);
            fileHarvester.RunHarvester();

            Assert.Equal(new[] { "Plan", "Budget", "Write the plan", "Review the budget", "Home" }, items.Select(e => e._item.Title));
            // Item events carry no file. Files arrive only through FileFound.
            Assert.All(items, e => Assert.Null(e._file));
            // The Tasks items are missing here, which limits FileFound to library items.
            Assert.Equal(new[] { "Shared Documents: Plan, Plan.docx", "Shared Documents: Budget, Budget.xlsx", "Site Pages: Home, Home.aspx" }, files);
        }

        [Fact]
        public void GetNextWebYieldsTheWebsThatWebFoundGives()
        {
            Assert.Equal(FoundWebs(new SiteHarvester(_sample, true)), new SiteHarvester(_sample, true).GetNextWeb(null).Select(w => w.Title));
            Assert.Equal(new[] { "Root" }, new SiteHarvester(_sample, false).GetNextWeb(null).Select(w => w.Title));

            // Team is Root's first sub web. Starting from it is expected to yield Team and then
            // its descendants, and nothing outside them.
            SPWeb team = new SPSite(_sample).OpenWeb().Webs.First();
            Assert.Equal(new[] { "Team", "Team Archive" }, new SiteHarvester(_sample, true).GetNextWeb(team).Select(w => w.Title));
        }

        [Fact]
        public void OverridablesRunAsTheirEventsDoAndOnWebFoundWithoutASubscriber()
        {
            // RecordingHarvester is non-recursive, so Site Pages, which sits outside Root, is
            // absent. The expected order has a list's files before its items. InvalidType is the
            // template value given to OnListFound when no filter is set.
            List<string> calls = new List<string>();
            RecordingHarvester harvester = new RecordingHarvester(calls);
            harvester.ListFound += (sender, e) => { };
            harvester.ItemFound += (sender, e) => { };
            harvester.FileFound += (sender, e) => { };
            harvester.RunHarvester();

            Assert.Equal(new[]
            {
                "web Root",
                "list Shared Documents, InvalidType", "file Plan.docx", "file Budget.xlsx", "item Plan", "item Budget",
                "list Tasks, InvalidType", "item Write the plan", "item Review the budget"
            }, calls);
        }

        /// <summary>
        /// Returns the titles in the order WebFound fired them.
        /// </summary>
        private static List<string> FoundWebs(SiteHarvester harvester)
        {
            List<string> titles = new List<string>();
            harvester.WebFound += (sender, e) => titles.Add(e._spWeb.Title);
            harvester.RunHarvester();
            return titles;
        }

        private static List<string> FoundLists(SPListTemplateType filter)
        {
            SiteHarvester harvester = new SiteHarvester(_sample, true, filter);
            List<string> titles = new List<string>();
            harvester.ListFound += (sender, e) => titles.Add(e._list.Title);
            harvester.RunHarvester();
            return titles;
        }

        /// <summary>
        /// Overrides the protected On methods, so each call is recorded even though nothing
        /// subscribes to WebFound.
        /// </summary>
        private class RecordingHarvester : SiteHarvester
        {
            private List<string> _calls;

            public RecordingHarvester(List<string> calls) : base(_sample, false)
            {
                _calls = calls;
            }

            protected override void OnWebFound(SPWeb web)
            {
                _calls.Add("web " + web.Title);
            }

            protected override void OnListFound(SPWeb web, SPList list, SPListTemplateType listTemplateType)
            {
                _calls.Add("list " + list.Title + ", " + listTemplateType);
            }

            protected override void OnListItemFound(SPWeb web, SPList list, SPListItem item)
            {
                _calls.Add("item " + item.Title);
            }

            protected override void OnFileFound(SPWeb web, SPList list, SPListItem item, SPFile file)
            {
                _calls.Add("file " + file.Name);
            }
        }
    }
}
