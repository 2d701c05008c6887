/*
 * Exercises file and folder operations through one connection to the shared test site. It covers
 * folder creation, uploads under each UploadType, cleanup after a failed upload, and GetFSObjects
 * listings by type, name prefix and depth, including a library the test name says is over the
 * throttling limit. Upload sends generated text to a site-relative path and returns that path.
 * Version formats a file's version as major.minor, and List collects the URLs GetFSObjects
 * returns, in the order returned.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SPConnectorLib.Tests
{
    public class FileTests
    {
        readonly Connector connector = TestSite.Connect();

        string Upload(string siteRelativePath, string library, UploadType type = UploadType.OverwriteIfExists, string text = "text")
        {
            // The target is a full URL, while the returned path stays site-relative for the status
            // calls.
            connector.UploadFile(TestSite.LocalFile(text), TestSite.Url + "/" + siteRelativePath, library, type, null);
            return siteRelativePath;
        }

        string Version(string siteRelativePath)
        {
            IFileStatus status = connector.GetFSObjectStatus(siteRelativePath).FileStatus;
            // For example, major 1 and minor 0 give "1.0".
            return status.MajorVersion + "." + status.MinorVersion;
        }

        string[] List(string path, FSObjectType type, string prefix, bool recursive)
        {
            IFSObjects objects = connector.GetFSObjects(path, type, prefix, recursive);
            return Enumerable.Range(0, objects.Count()).Select(i => objects.Item(i).Url()).ToArray();
        }

        [Fact]
        public void CreateFolderMakesIntermediateFoldersOnlyWhenAsked()
        {
            string top = TestSite.Unique("Shared Documents/Tree");
            connector.CreateFolder(top + "/A/B", true);
            Assert.True(connector.GetFSObjectStatus(top + "/A/B").IsFolder);
            // Without the intermediate flag, a missing parent folder makes the call fail.
            Assert.ThrowsAny<Exception>(() => connector.CreateFolder(top + "/C/D", false));
            // Leading and trailing slashes are accepted, and the next lines show that creating an
            // existing folder again does not fail.
            connector.CreateFolder("/" + top + "/C/", false);
            connector.CreateFolder(top + "/C/D", false);
            connector.CreateFolder(top + "/A", false);
            // A recursive folder listing puts each folder right before its children.
            Assert.Equal(new[] { top + "/A", top + "/A/B", top + "/C", top + "/C/D" }, List(top, FSObjectType.Folder, "", true));
        }

        [Fact]
        public void UploadFileStoresTheFileAndGivesItsItem()
        {
            string folder = TestSite.Unique("Shared Documents/Up");
            connector.CreateFolder(folder, false);
            string local = TestSite.LocalFile("first content");
            IUploadResultInfo result = connector.UploadFile(local, TestSite.Url + "/" + folder + "/a.txt", "Documents", UploadType.OverwriteIfExists, null);
            // The local temp file's name is reused as the upload name, and here the library is
            // given by URL name.
            Upload("Shared Documents/" + Path.GetFileName(local), "Shared Documents");
            IFSObjects listed = connector.GetFSObjects(folder, FSObjectType.File, "", false);
            // The upload result's item id and modified time match what a listing returns for the
            // same file.
            Assert.Equal(result.ItemId(), listed.Item(0).ItemId());
            Assert.Equal(result.ModifiedTime(), listed.Item(0).LastModified());
            // With null metadata there is nothing to report, so MetadataError is empty.
            Assert.Equal("", result.MetadataError());
            // "first content" is 13 bytes.
            Assert.Equal(13, connector.GetFSObjectStatus(folder + "/a.txt").FileStatus.Length);
            Assert.True(connector.GetFSObjectStatus("Shared Documents/" + Path.GetFileName(local)).Exists);
        }

        [Fact]
        public void UploadOverAnExistingFileFollowsTheUploadType()
        {
            string name = TestSite.Unique("v") + ".txt";
            Upload("Shared Documents/" + name, "Documents");
            Upload("Drafts/" + name, "Drafts");
            Upload("Plain/" + name, "Plain");
            // A first upload lands at 1.0 in Documents and at 0.1 in Drafts, which keeps minor
            // versions.
            Assert.Equal("1.0", Version("Shared Documents/" + name));
            Assert.Equal("0.1", Version("Drafts/" + name));

            // ShowErrorIfExists refuses an existing file. The three version-creating or
            // metadata-only types below are refused when the library has versioning off.
            var refused = Assert.Throws<Exception>(() => Upload("Plain/" + name, "Plain", UploadType.ShowErrorIfExists));
            Assert.Equal("Unable to start upload file because file with same name already exist.", refused.Message);
            foreach (UploadType type in new[] { UploadType.CreateNewVersions, UploadType.UpdateMetadataWithoutUpload, UploadType.UpdateOnlyAdditionalMetadata })
            {
                refused = Assert.Throws<Exception>(() => Upload("Plain/" + name, "Plain", type));
                Assert.Equal("Unable to increment version due to the versioning is disabled in file library", refused.Message);
            }
            // In a versioned library, CreateNewVersions leaves the version at 1.0.
            Upload("Shared Documents/" + name, "Documents", UploadType.CreateNewVersions);
            Assert.Equal("1.0", Version("Shared Documents/" + name));

            Upload("Shared Documents/" + name, "Documents", UploadType.IncrementMajorVersion);
            Assert.Equal("2.0", Version("Shared Documents/" + name));
            Upload("Drafts/" + name, "Drafts", UploadType.IncrementMinorVersion);
            Assert.Equal("0.2", Version("Drafts/" + name));
            // OverwriteIfExists keeps the current version of 0.2.
            Upload("Drafts/" + name, "Drafts", UploadType.OverwriteIfExists);
            Assert.Equal("0.2", Version("Drafts/" + name));
            // The default options follow each library: Drafts goes from 0.2 to 0.3 and Plain stays
            // at 1.0. ChangeFile takes Documents from 2.0 to 3.0 and replaces the content;
            // "changed" is 7 bytes.
            Upload("Drafts/" + name, "Drafts", UploadType.UseDefaultVersioningOptions);
            Upload("Shared Documents/" + name, "Documents", UploadType.ChangeFile, "changed");
            Upload("Plain/" + name, "Plain", UploadType.UseDefaultVersioningOptions);
            Assert.Equal(new[] { "0.3", "3.0", "1.0" }, new[] { Version("Drafts/" + name), Version("Shared Documents/" + name), Version("Plain/" + name) });
            Assert.Equal(7, connector.GetFSObjectStatus("Shared Documents/" + name).FileStatus.Length);
        }

        [Fact]
        public void AFailedUploadRemovesTheFileItCreatedAndGivesBackTheCheckOutItTook()
        {
            string path = TestSite.Unique("Shared Documents/lost") + ".txt";
            // A missing local file makes the upload throw with the local name in the message, and
            // the target file is gone afterwards.
            var error = Assert.Throws<Exception>(() => connector.UploadFile("/nonexistent/local.txt", TestSite.Url + "/" + path, "Documents", UploadType.OverwriteIfExists, null));
            Assert.Contains("local.txt", error.Message);
            Assert.False(connector.GetFSObjectStatus(path).Exists);
            // The check runs for a versioned and an unversioned library. A failed upload over an
            // existing file leaves it checked in and at the version it had before.
            foreach (string library in new[] { "Shared Documents", "Plain" })
            {
                string kept = Upload(TestSite.Unique(library + "/kept") + ".txt", library, UploadType.IncrementMajorVersion);
                string version = Version(kept);
                Assert.Throws<Exception>(() => connector.UploadFile("/nonexistent/local.txt", TestSite.Url + "/" + kept, library, UploadType.IncrementMajorVersion, null));
                Assert.False(connector.GetFSObjectStatus(kept).FileStatus.IsCheckedOut);
                Assert.Equal(version, Version(kept));
            }
        }

        [Fact]
        public void GetFSObjectsListsByTypePrefixAndDepthInFileRefOrder()
        {
            string top = TestSite.Unique("Plain/List");
            connector.CreateFolder(top + "/Sub", true);
            Upload(top + "/b.txt", "Plain");
            Upload(top + "/a.txt", "Plain");
            Upload(top + "/Sub/a2.txt", "Plain");
            // Entries come back sorted by URL ignoring case, so a.txt and b.txt come before Sub.
            Assert.Equal(new[] { top + "/a.txt", top + "/b.txt", top + "/Sub" }, List(top, FSObjectType.All, "", false));
            Assert.Equal(new[] { top + "/a.txt", top + "/b.txt" }, List(top, FSObjectType.File, "", false));
            Assert.Equal(new[] { top + "/Sub" }, List(top, FSObjectType.Folder, "", false));
            // In recursive listings, children follow right after their folder.
            Assert.Equal(new[] { top + "/a.txt", top + "/b.txt", top + "/Sub/a2.txt" }, List(top, FSObjectType.File, "", true));
            Assert.Equal(new[] { top + "/a.txt", top + "/b.txt", top + "/Sub", top + "/Sub/a2.txt" }, List(top, FSObjectType.All, "", true));
            // With prefix "a", only the top-level a.txt is returned, even though the listing is
            // recursive and Sub holds a2.txt.
            Assert.Equal(new[] { top + "/a.txt" }, List(top, FSObjectType.All, "a", true));
            // The new folder shows up in the library root's non-recursive listing.
            Assert.Contains(top, List("Plain", FSObjectType.Folder, "", false));
        }

        [Fact]
        public void GetFSObjectsPagesThroughALibraryOverTheThrottlingLimit()
        {
            // Archive is prepared on the site beforehand, and its five Box folders must all come
            // back from the root listing.
            Assert.Equal(new[] { "Archive/Box 0", "Archive/Box 1", "Archive/Box 2", "Archive/Box 3", "Archive/Box 4" }, List("Archive", FSObjectType.All, "", false));
            // Box 3 holds Letter 31 through Letter 39, nine files.
            Assert.Equal(Enumerable.Range(1, 9).Select(i => "Archive/Box 3/Letter 3" + i + ".txt"), List("Archive/Box 3", FSObjectType.File, "", false));
            Assert.Equal(new[] { "Archive/Box 2/Letter 21.txt" }, List("Archive/Box 2", FSObjectType.File, "Letter 21", true));
            string[] all = List("Archive", FSObjectType.File, "", true);
            // All 45 files come back in case-insensitive order, so the pages are merged into one
            // sorted list.
            Assert.Equal(all.OrderBy(url => url, StringComparer.OrdinalIgnoreCase), all);
            Assert.Equal(45, all.Length);

            // Uploading and downloading still work in this library. "Letter 10" sorts before
            // "Letter 11", so the new file appears first in Box 1.
            IUploadResultInfo result = connector.UploadFile(TestSite.LocalFile("letter ten"), TestSite.Url + "/Archive/Box 1/Letter 10.txt", "Archive", UploadType.OverwriteIfExists, null);
            Assert.True(result.ItemId() > 0);
            Assert.Equal(Enumerable.Range(0, 10).Select(i => "Archive/Box 1/Letter 1" + i + ".txt"), List("Archive/Box 1", FSObjectType.File, "", false));
            string local = Path.GetTempFileName();
            connector.DownloadFile(TestSite.Url + "/Archive/Box 1/Letter 10.txt", local, false);
            Assert.Equal("letter ten", File.ReadAllText(local));
        }

        [Fact]
        public void GetFSObjectsTellsFilesNeverCheckedIn()
        {
            string name = TestSite.Unique("new") + ".txt";
            Upload("Drafts/" + name + ".done", "Drafts");
            var cc = connector.createClientContext().Context();
            // FileTools.CreateFile adds a file to Drafts directly through the client object model,
            // after finding the list by title or internal name.
            FileTools.CreateFile(WebTools.GetListByTitleOrInternalName(cc.Web, "Drafts"), TestSite.Url + "/Drafts/" + name);
            IFSObjects objects = connector.GetFSObjects("Drafts", FSObjectType.File, name, false);
            // Prefix name matches both the created file and the ".done" upload. The created file
            // comes first and reports IsNeverCheckedIn, and the uploaded one does not.
            Assert.Equal(new[] { true, false }, Enumerable.Range(0, 2).Select(i => objects.Item(i).IsNeverCheckedIn()));
            // For another user, the first listed item reports false, so the result depends on the
            // user who lists.
            Assert.False(TestSite.Connect("bob").GetFSObjects("Drafts", FSObjectType.File, name, false).Item(0).IsNeverCheckedIn());
        }

        [Fact]
        public void GetFSObjectsLeavesOutTheBackupFolder()
        {
            connector.CreateFolder("Plain/_Backup", false);
            // A folder named _Backup at the library root is left out of the listing.
            Assert.DoesNotContain("Plain/_Backup", List("Plain", FSObjectType.All, "", false));
        }
    }
}
