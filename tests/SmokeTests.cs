using Xunit;

namespace SPConnectorLib.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Smoke()
        {
            var c = TestSite.Connect();
            Assert.Equal("/sites/demo", c.GetSiteServerRelativeUrl());
            var libs = c.GetDocumentLibraries();
            Assert.True(libs.Count() > 3);
            string folder = TestSite.Unique("Smoke");
            c.CreateFolder("Shared Documents/" + folder + "/B", true);
            var r = c.UploadFile(TestSite.LocalFile("hello"), TestSite.Url + "/Shared Documents/" + folder + "/a.txt", "Documents", UploadType.OverwriteIfExists, null);
            Assert.True(r.ItemId() > 0);
            var objs = c.GetFSObjects("Shared Documents/" + folder, FSObjectType.All, "", true);
            Assert.Equal(2, objs.Count());
        }
    }
}
