/*
 * Takes a site file path and an optional list template name from the command line. It subscribes a
 * console writer to each of the harvester's six events and runs the harvest, printing one line per
 * web, content type, feature, list, item and file it reports. It then walks GetNextWeb from null
 * and prints each web's title.
 */
using System;
using Microsoft.SharePoint;

namespace SharePointHarvester.Example
{
    /// <summary>
    /// Harvests a site file and prints what each event reports, then the webs that GetNextWeb yields
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Without a site file path it prints usage and exits with 1.
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <site file> [<list template>]");
                return 1;
            }

            // Enum.Parse is case-sensitive and throws on any other name, so "webpagelibrary" fails
            // while "WebPageLibrary" parses. With no second argument, InvalidType is passed, which
            // the tests show lets every list through.
            SPListTemplateType filter = args.Length > 1 ? Enum.Parse<SPListTemplateType>(args[1]) : SPListTemplateType.InvalidType;
            SiteHarvester harvester = new SiteHarvester(args[0], true, filter);
            harvester.WebFound += (sender, e) => Console.WriteLine("Web: " + e._spWeb.Title);
            harvester.ContentTypeFound += (sender, e) => Console.WriteLine("  Content type: " + e._contentType.Name);
            harvester.FeatureFound += (sender, e) => Console.WriteLine("  Feature: " + e._feature.DefinitionId);
            harvester.ListFound += (sender, e) => Console.WriteLine("  List: " + e._list.Title);
            harvester.ItemFound += (sender, e) => Console.WriteLine("    Item: " + e._item.Title);
            harvester.FileFound += (sender, e) => Console.WriteLine("    File: " + e._file.Name);
            harvester.RunHarvester();

            // Passing null starts from the root web, and the tests expect the same webs, in the
            // same order, as WebFound reported.
            foreach (SPWeb web in harvester.GetNextWeb(null))
            {
                Console.WriteLine("Next web: " + web.Title);
            }
            return 0;
        }
    }
}
