/*
 * Exercises check-out, check-in, status and removal against the shared test site with two fixed
 * connections: the default user, who creates the files, and a second user, who reads them. NewFile
 * uploads a fresh, uniquely named text file and returns its site-relative path. Status and remove
 * calls take that path as it is, while check-out, check-in and download calls need the site URL
 * put in front of it. Most tests then compare what each user sees of the same file.
 */
using System;
using System.IO;
using Xunit;

namespace SPConnectorLib.Tests
{
    public class CheckOutTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own pair of
        /// connections.
        /// </summary>
        readonly Connector alice = TestSite.Connect();
        readonly Connector bob = TestSite.Connect("bob");

        string NewFile(string library, string text = "content")
        {
            // TestSite.Unique stops paths from colliding between tests and runs; the extension is
            // added after the unique part.
            string path = TestSite.Unique(library + "/file") + ".txt";
            // The library is passed by URL name and the metadata is null. Elsewhere the same
            // parameter takes a title such as Documents.
            alice.UploadFile(TestSite.LocalFile(text), TestSite.Url + "/" + path, library, UploadType.OverwriteIfExists, null);
            return path;
        }

        [Fact]
        public void GetFSObjectStatusDescribesFilesFoldersAndMissingPaths()
        {
            string path = NewFile("Shared Documents", "twelve bytes");
            IFSObjectStatus status = bob.GetFSObjectStatus(path);
            Assert.True(status.Exists && status.IsFile && !status.IsFolder);
            // Length is the byte count, and "twelve bytes" is 12 ASCII characters.
            Assert.Equal(12, status.FileStatus.Length);
            Assert.Equal(FileHistoryType.UserCreated, status.FileStatus.HistoryType);
            Assert.True(status.FileStatus.ModificationTime >= status.FileStatus.CreationTime);
            Assert.Equal(1, status.FileStatus.MajorVersion);
            Assert.True(status.FileStatus.CanEdit);
            Assert.False(status.FileStatus.IsCheckedOut);
            // A third user is expected to lack edit rights on the same file, so CanEdit depends on
            // the user who asks.
            Assert.False(TestSite.Connect("rita").GetFSObjectStatus(path).FileStatus.CanEdit);

            alice.CheckOutFile(TestSite.Url + "/" + path);
            // Once the owner checks the file out, another user sees the check-out and the holder's
            // display name. IsCheckedOutByCurrentUser is true only for the holder.
            Assert.Equal("Alice Admin", bob.GetFSObjectStatus(path).FileStatus.CheckedOutUser);
            Assert.False(bob.GetFSObjectStatus(path).FileStatus.IsCheckedOutByCurrentUser);
            Assert.True(alice.GetFSObjectStatus(path).FileStatus.IsCheckedOutByCurrentUser);

            string folder = TestSite.Unique("Shared Documents/Empty");
            alice.CreateFolder(folder, false);
            IFolderStatus folderStatus = bob.GetFSObjectStatus(folder).FolderStatus;
            // A new folder with nothing in it reports IsEmpty, zero items, and that it is not a
            // library root.
            Assert.True(folderStatus.IsEmpty && !folderStatus.IsRoot && folderStatus.ItemCount == 0);
            // The bare library name resolves to the library's root folder, which is not empty
            // because NewFile put a file there.
            IFSObjectStatus root = bob.GetFSObjectStatus("Shared Documents");
            Assert.True(root.IsFolder && root.FolderStatus.IsRoot && !root.FolderStatus.IsEmpty && root.FolderStatus.ItemCount > 0);
            // A missing file under an existing folder gives a status with Exists false instead of
            // throwing.
            Assert.False(bob.GetFSObjectStatus(folder + "/nothing.txt").Exists);
        }

        [Fact]
        public void DownloadFileWritesTheBytesAndMayCheckTheFileOut()
        {
            string path = NewFile("Shared Documents", "downloaded");
            string local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // With the check-out flag false, the download only writes the bytes and leaves the
            // file free.
            bob.DownloadFile(TestSite.Url + "/" + path, local, false);
            Assert.Equal("downloaded", File.ReadAllText(local));
            Assert.False(bob.GetFSObjectStatus(path).FileStatus.IsCheckedOut);

            // With the flag true, the downloader also checks the file out. A second user then
            // asking for a check-out gets the quoted message as the exception text.
            bob.DownloadFile(TestSite.Url + "/" + path, local, true);
            Assert.True(bob.GetFSObjectStatus(path).FileStatus.IsCheckedOutByCurrentUser);
            var error = Assert.Throws<Exception>(() => alice.DownloadFile(TestSite.Url + "/" + path, local, true));
            Assert.Equal("RS_MESSAGE_CHECKOUT_FAILED", error.Message);
            // The third user's check-out of a file in Plain throws; only the exception type is
            // checked.
            Assert.Throws<Exception>(() => TestSite.Connect("rita").CheckOutFile(TestSite.Url + "/" + NewFile("Plain")));
        }

        [Fact]
        public void CheckInFileTakesTheLibraryAndUploadType()
        {
            string path = NewFile("Shared Documents");
            alice.CheckOutFile(TestSite.Url + "/" + path);
            // Here the library is given by title. IncrementMajorVersion takes the freshly uploaded
            // file from major 1 to major 2.
            alice.CheckInFile(TestSite.Url + "/" + path, "Documents", UploadType.IncrementMajorVersion, "major");
            IFileStatus status = alice.GetFSObjectStatus(path).FileStatus;
            Assert.Equal(2, status.MajorVersion);
            Assert.False(status.IsCheckedOut);
            alice.CheckOutFile(TestSite.Url + "/" + path);
            // OverwriteIfExists keeps major version 2, so this check-in replaces the version
            // instead of adding one.
            alice.CheckInFile(TestSite.Url + "/" + path, "Documents", UploadType.OverwriteIfExists, "overwrite");
            Assert.Equal(2, alice.GetFSObjectStatus(path).FileStatus.MajorVersion);
        }

        [Fact]
        public void TheOlderCheckInFileTakesZeroOneOrTwo()
        {
            // Drafts has minor versioning and required check-out, so the string check-in codes
            // show their different effects.
            string path = NewFile("Drafts");
            string url = TestSite.Url + "/" + path;
            alice.CheckOutFile(url);
            // Code 0 is a minor check-in: the new file at 0.1 moves to minor version 2.
            alice.CheckInFile(url, "minor", "0");
            Assert.Equal(2, alice.GetFSObjectStatus(path).FileStatus.MinorVersion);
            alice.CheckOutFile(url);
            // Code 1 publishes a major version, so the file reaches 1.0.
            alice.CheckInFile(url, "major", "1");
            Assert.Equal(1, alice.GetFSObjectStatus(path).FileStatus.MajorVersion);
            alice.CheckOutFile(url);
            // Code 2 overwrites, so the version stays at 1.0.
            alice.CheckInFile(url, "overwrite", "2");
            Assert.Equal("1 0", alice.GetFSObjectStatus(path).FileStatus.MajorVersion + " " + alice.GetFSObjectStatus(path).FileStatus.MinorVersion);
            alice.CheckOutFile(url);
            // Any other code throws, and the message quotes the code it was given.
            Assert.Equal("Unknow check in type: 3", Assert.Throws<Exception>(() => alice.CheckInFile(url, "", "3")).Message);
        }

        [Fact]
        public void UndoAndDiscardReleaseTheCheckOut()
        {
            string url = TestSite.Url + "/" + NewFile("Shared Documents");
            // UndoFileCheckOut returns false when nothing is checked out and true once it releases
            // a check-out. A missing file also gives false instead of an exception.
            Assert.False(alice.UndoFileCheckOut(url));
            alice.CheckOutFile(url);
            Assert.True(alice.UndoFileCheckOut(url));
            alice.CheckOutFile(url);
            alice.DiscardCheckOut(url);
            // GetFSObjectStatus wants a site-relative path, so the site URL and the slash after it
            // are cut off the full URL.
            Assert.False(alice.GetFSObjectStatus(url.Substring(TestSite.Url.Length + 1)).FileStatus.IsCheckedOut);
            Assert.False(alice.UndoFileCheckOut(url + ".missing"));
        }

        [Fact]
        public void RemoveFileAndRemoveFolderRefuseABareLibrary()
        {
            string folder = TestSite.Unique("Shared Documents/Gone");
            // Passing true creates both Gone and Inner in one call.
            alice.CreateFolder(folder + "/Inner", true);
            string path = folder + "/Inner/file.txt";
            alice.UploadFile(TestSite.LocalFile("x"), TestSite.Url + "/" + path, "Documents", UploadType.OverwriteIfExists, null);
            string other = NewFile("Shared Documents");

            alice.RemoveFile(other);
            Assert.False(alice.GetFSObjectStatus(other).Exists);
            // RemoveFolder deletes the folder together with its subfolder and the file inside it.
            alice.RemoveFolder(folder);
            Assert.False(alice.GetFSObjectStatus(folder).Exists);
            Assert.False(alice.GetFSObjectStatus(path).Exists);
            // Both calls refuse a bare library name, each with its own message, so neither deletes
            // a whole library.
            Assert.Equal("Shared Documents is not a file", Assert.Throws<Exception>(() => alice.RemoveFile("Shared Documents")).Message);
            Assert.Equal("Shared Documents is not a folder", Assert.Throws<Exception>(() => alice.RemoveFolder("Shared Documents")).Message);
        }
    }
}
