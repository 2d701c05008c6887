using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SPConnectorLib.Tests
{
    /// <summary>
    /// The one place that points the SharePoint stand-in at its site file, and signs in to it.
    /// </summary>
    static class TestSite
    {
        internal const string Url = "http://localhost/sites/demo";

        static TestSite()
        {
            Environment.SetEnvironmentVariable("SHAREPOINT_STANDIN_SITE", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site.xml"));
        }

        internal static Connector Connect(string user = "alice", string password = null, string url = Url)
        {
            var connector = new Connector();
            connector.SetServerInfo(url, user, password ?? user + "-pw", "DEMO");
            return connector;
        }

        /// <summary>
        /// A new local file with the text, in the temp folder.
        /// </summary>
        internal static string LocalFile(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), "spc-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, text);
            return path;
        }

        internal static string Value(IMetadataCollection metadata, string name)
        {
            return Enumerable.Range(0, metadata.Count()).Select(metadata.Item).Single(i => i.Name() == name).Value();
        }

        internal static string Unique(string prefix)
        {
            return prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
