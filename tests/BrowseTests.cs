/*
 * Checks what the connector reports when browsing the shared test site: which subwebs each user
 * can see, which lists count as document libraries, how a library title maps to its URL name, and
 * each library's versioning flags. Each test opens its own connection through TestSite.Connect,
 * either as the default user or under a given user name.
 */
using System;
using System.Linq;
using Xunit;

namespace SPConnectorLib.Tests
{
    public class BrowseTests
    {
        [Fact]
        public void GetSubsitesGivesTheSubwebsTheUserCanSee()
        {
            ISubsites subsites = TestSite.Connect().GetSubsites();
            // Subsites are read by index through Count and Item, in the order the site returns
            // them, and the default user sees both subwebs.
            Assert.Equal(new[] { "/sites/demo/projects", "/sites/demo/board" }, Enumerable.Range(0, subsites.Count()).Select(i => subsites.Item(i).ServerRelativeUrl()));
            // A connection for another user gets only one of the two subwebs, so the result
            // depends on who is asking.
            subsites = TestSite.Connect("bob").GetSubsites();
            Assert.Equal(new[] { "/sites/demo/projects" }, Enumerable.Range(0, subsites.Count()).Select(i => subsites.Item(i).ServerRelativeUrl()));
        }

        [Fact]
        public void GetDocumentLibrariesLeavesOutHiddenApplicationAndOtherLists()
        {
            IDocumentLibraries libraries = TestSite.Connect().GetDocumentLibraries();
            var found = Enumerable.Range(0, libraries.Count()).Select(i => libraries.Item(i)).ToList();
            // Five libraries are expected. ExternalName gives the title and StartingUrl gives the
            // URL folder name, and these differ for two of them: Documents is Shared Documents and
            // Plain Files is Plain.
            Assert.Equal(new[] { "Documents", "Drafts", "Plain Files", "Archive", "Records" }, found.Select(l => l.ExternalName()));
            Assert.Equal(new[] { "Shared Documents", "Drafts", "Plain", "Archive", "Records" }, found.Select(l => l.StartingUrl()));
            Assert.All(found, l => Assert.NotEqual(Guid.Empty, l.Id()));
        }

        [Fact]
        public void TranslateLibraryNameTakesATitleOrAUrl()
        {
            IConnector connector = TestSite.Connect();
            Assert.Equal("Plain", connector.TranslateLibraryName("Plain Files"));
            Assert.Equal("Shared Documents", connector.TranslateLibraryName("Shared Documents"));
            // An unknown name throws a plain Exception, and its message ends with the site URL.
            var error = Assert.Throws<Exception>(() => connector.TranslateLibraryName("Nothing"));
            Assert.Equal("Unknown library: Nothing on " + TestSite.Url, error.Message);
        }

        [Fact]
        public void EachLibraryGivesItsOwnVersioningSettings()
        {
            IConnector connector = TestSite.Connect();
            // Each triple is versioning, minor versioning and required check-out for one library,
            // looked up by URL name. The three libraries cover everything on, major versions only,
            // and nothing on.
            Assert.Equal(new[] { true, true, true }, new[] { connector.FileVersioningEnabled("Drafts"), connector.FileMinorVersioningEnabled("Drafts"), connector.IsCheckOutRequired("Drafts") });
            Assert.Equal(new[] { true, false, false }, new[] { connector.FileVersioningEnabled("Documents"), connector.FileMinorVersioningEnabled("Documents"), connector.IsCheckOutRequired("Documents") });
            Assert.Equal(new[] { false, false, false }, new[] { connector.FileVersioningEnabled("Plain"), connector.FileMinorVersioningEnabled("Plain"), connector.IsCheckOutRequired("Plain") });
        }
    }
}
