/*
 * Tests source file support on the demo site through TestSite connections: enabling it on a site,
 * then in a library, then uploading source files into a _Backup folder. Enabling on the site comes
 * first, and each later test repeats it and expects true, so enabling can safely be run again. The
 * bob connection gets false rather than an exception and changes nothing. Results are checked
 * through the connector's own calls and, for schema details, through the web of its client
 * context.
 */
using System.Linq;
using Xunit;

namespace SPConnectorLib.Tests
{
    public class SourceFilesTests
    {
        /// <summary>
        /// A separate subsite for the library and upload tests, apart from the board site used to
        /// test enabling on the site.
        /// </summary>
        const string Projects = TestSite.Url + "/projects";


        [Fact]
        public void EnableSourceFilesSupportOnSiteMakesItsTypeAndColumnsOnce()
        {
            IConnector alice = TestSite.Connect(url: TestSite.Url + "/board");
            Assert.False(alice.IsSourceFilesSupportEnabledOnSite());
            // Bob's failed attempt must leave the board site without support.
            Assert.False(TestSite.Connect("bob", url: TestSite.Url + "/board").EnableSourceFilesSupportOnSite());
            Assert.False(alice.IsSourceFilesSupportEnabledOnSite());
            Assert.True(alice.EnableSourceFilesSupportOnSite());
            Assert.True(alice.IsSourceFilesSupportEnabledOnSite());
            // A second call also succeeds, and the Single lookup below shows the content type
            // still exists only once.
            Assert.True(alice.EnableSourceFilesSupportOnSite());

            var web = ((Connector)alice).createClientContext().Context().Web;
            var type = web.ContentTypes.Single(t => t.Name == "RS Source File");
            // The type links exactly these fields, in this order.
            Assert.Equal(new[] { "FileLeafRef", "Title", "RSSourceFilePath" }, type.FieldLinks.Select(l => l.Name));
            // The two site columns are the only fields in the RS Service Fields group.
            Assert.Equal(new[] { "Source File Path", "Source Files" }, web.Fields.Where(f => f.SchemaXml.Contains("Group=\"RS Service Fields\"")).Select(f => f.Title));
        }

        [Fact]
        public void EnableSourceFilesSupportInLibraryLinksTheNamedAndDefaultTypes()
        {
            var alice = TestSite.Connect(url: Projects);
            Assert.True(alice.EnableSourceFilesSupportOnSite());
            Assert.False(TestSite.Connect("bob", url: Projects).EnableSourceFilesSupportInLibrary("Specs", new[] { "Folder" }));
            Assert.True(alice.EnableSourceFilesSupportInLibrary("Specs", new[] { "Folder" }));

            var list = WebTools.GetListByTitleOrInternalName(alice.createClientContext().Context().Web, "Specs");
            // The source file type is added to the library but hidden, while the named Folder type
            // and Document each get an RSSourceFiles link.
            Assert.True(list.ContentTypes.Single(t => t.Name == "RS Source File").Hidden);
            foreach (string name in new[] { "Folder", "Document" })
                Assert.Contains("RSSourceFiles", list.ContentTypes.Single(t => t.Name == name).FieldLinks.Select(l => l.Name));
            IContentTypes shown = alice.GetListContentTypes("Specs");
            // GetListContentTypes leaves out hidden types.
            Assert.DoesNotContain("RS Source File", Enumerable.Range(0, shown.Count()).Select(i => shown.Item(i).GetName()));
        }

        [Fact]
        public void UploadSourceFileKeepsTheOriginalPathUnderBackup()
        {
            var alice = TestSite.Connect(url: Projects);
            Assert.True(alice.EnableSourceFilesSupportOnSite());
            // A unique folder keeps repeated runs from finding earlier copies.
            string folder = TestSite.Unique("Scans");
            alice.UploadSourceFile(TestSite.LocalFile("one"), "Specs", folder + "/scan.pdf");
            alice.UploadSourceFile(TestSite.LocalFile("two"), "Specs", folder + "/scan.pdf");
            // Three uploads to the same path leave scan.pdf plus the numbered copies scan (1).pdf
            // and scan (2).pdf in the backup folder.
            alice.UploadSourceFile(TestSite.LocalFile("three"), "Specs", folder + "/scan.pdf");

            IFSObjects files = alice.GetFSObjects("Specs/_Backup/" + folder, FSObjectType.File, "", false);
            Assert.Equal(new[] { "scan (1).pdf", "scan (2).pdf", "scan.pdf" }, Enumerable.Range(0, files.Count()).Select(i => files.Item(i).Url().Substring(files.Item(i).Url().LastIndexOf('/') + 1)));
            // Each copy is typed RS Source File, and its Source File Path holds the path that was
            // given to the upload, relative to the library.
            IMetadataCollection metadata = alice.DownloadFileMetadata(Projects + "/Specs/_Backup/" + folder + "/scan (1).pdf");
            Assert.Equal("RS Source File", metadata.GetContentType());
            Assert.Equal(folder + "/scan.pdf", TestSite.Value(metadata, "Source File Path"));
            IFSObjects top = alice.GetFSObjects("Specs", FSObjectType.All, "", false);
            // No top-level entry of the library has the URL Specs/_Backup.
            Assert.DoesNotContain("Specs/_Backup", Enumerable.Range(0, top.Count()).Select(i => top.Item(i).Url()));
        }

        [Fact]
        public void UploadSourceFileWithoutSupportIsAPlainUpload()
        {
            // In the Plain library, where support is not enabled, the upload still goes under
            // _Backup but keeps the Document content type.
            var alice = TestSite.Connect();
            string original = TestSite.Unique("Plain scans") + "/scan.pdf";
            alice.UploadSourceFile(TestSite.LocalFile("plain"), "Plain", original);
            Assert.Equal("Document", alice.DownloadFileMetadata(TestSite.Url + "/Plain/_Backup/" + original).GetContentType());
        }
    }
}
