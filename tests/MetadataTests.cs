/*
 * Checks that file metadata written by UploadFile and UpdateMetadata reads back through
 * DownloadFileMetadata and DownloadFileMetadataExt. It also checks that unacceptable values are
 * reported through MetadataError or an exception without leaving the file checked out. Finally it
 * checks how content types, lookup values and term sets are described. Term set ids, term ids and
 * the Colors list id come from site.xml in the test output folder, and Record builds a complete
 * metadata collection for the Record content type.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SPConnectorLib.Tests
{
    public class MetadataTests
    {
        readonly Connector connector = TestSite.Connect();
        readonly IObjectFactory factory = new ObjectFactory();
        /// <summary>
        /// The file is loaded once as a static. Its first TermSet gives the set id, that set's
        /// first Term gives a top term, and that term's first child gives a nested term.
        /// </summary>
        static readonly XElement site = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site.xml"));
        static readonly string shadesTermSet = (string)site.Element("TermSet").Attribute("Id");
        static readonly string red = (string)site.Element("TermSet").Element("Term").Attribute("Id");
        static readonly string darkRed = (string)site.Element("TermSet").Element("Term").Element("Term").Attribute("Id");

        IMetadataCollection Record()
        {
            IMetadataCollection metadata = new MetadataCollection();
            // Each value is given as a string with its field kind and keyed by internal name, such
            // as DueDate. On read-back the keys are display names, such as Due Date.
            metadata.SetContentType("Record");
            metadata.Add("Title", "Quarterly report", MetadataFieldType.SingleLine);
            metadata.Add("Notes", "line one\nline two", MetadataFieldType.MultiLine);
            metadata.Add("Status", "Final", MetadataFieldType.Choice);
            metadata.Add("Pages", "12.5", MetadataFieldType.Number);
            metadata.Add("Price", "9.95", MetadataFieldType.Currency);
            metadata.Add("Approved", "True", MetadataFieldType.Boolean);
            metadata.Add("DueDate", "2026-03-05T00:00:00", MetadataFieldType.DateTime);
            metadata.Add("Link", "http://example.com/report", MetadataFieldType.URL);
            // The lookup item takes item ids from the Colors list, and the taxonomy item takes
            // term ids.
            metadata.Add(factory.CreateLookupMetadataCollectionItem("Color Refs", new[] { 1, 3 }));
            metadata.Add(factory.CreateTaxonomyMetadataCollectionItem("Shades", new[] { red, darkRed }));
            return metadata;
        }


        [Fact]
        public void WhatUploadFileWritesDownloadFileMetadataReadsBack()
        {
            string path = TestSite.Unique("Records/report") + ".txt";
            IUploadResultInfo result = connector.UploadFile(TestSite.LocalFile("report"), TestSite.Url + "/" + path, "Records", UploadType.OverwriteIfExists, Record());
            // An empty MetadataError means every value was accepted.
            Assert.Equal("", result.MetadataError());

            IMetadataCollection read = connector.DownloadFileMetadata(TestSite.Url + "/" + path);
            Assert.Equal("Record", read.GetContentType());
            Assert.Equal("Quarterly report", TestSite.Value(read, "Title"));
            Assert.Equal("line one\nline two", TestSite.Value(read, "Notes"));
            Assert.Equal("Final", TestSite.Value(read, "Status"));
            Assert.Equal("12.5", TestSite.Value(read, "Pages"));
            Assert.Equal("9.95", TestSite.Value(read, "Price"));
            Assert.Equal("True", TestSite.Value(read, "Approved"));
            // The date comes back in the same ISO form it was written in.
            Assert.Equal("2026-03-05T00:00:00", TestSite.Value(read, "Due Date"));
            Assert.Equal("http://example.com/report", TestSite.Value(read, "Link"));
            // Multi-value lookups read back as id:value pairs joined by commas, and taxonomy
            // values as term id:label pairs joined the same way.
            Assert.Equal("1:Red,3:Blue", TestSite.Value(read, "Color Refs"));
            Assert.Equal(red + ":Red," + darkRed + ":Dark Red", TestSite.Value(read, "Shades"));
            // Writing metadata during the upload still leaves the file checked in.
            Assert.False(connector.GetFSObjectStatus(path).FileStatus.IsCheckedOut);
        }

        [Fact]
        public void AValueAFieldCannotTakeComesBackInMetadataError()
        {
            string path = TestSite.Unique("Records/bad") + ".txt";
            IMetadataCollection metadata = new MetadataCollection();
            // One acceptable value sits among bad ones. Each rejected value and the unknown field
            // are named in MetadataError, while the acceptable Title is still written.
            metadata.Add("Title", "Still written", MetadataFieldType.SingleLine);
            metadata.Add("Pages", "many", MetadataFieldType.Number);
            metadata.Add("Approved", "perhaps", MetadataFieldType.Boolean);
            metadata.Add("DueDate", "05.03.2026", MetadataFieldType.DateTime);
            metadata.Add("Missing Field", "x", MetadataFieldType.SingleLine);
            IUploadResultInfo result = connector.UploadFile(TestSite.LocalFile("bad"), TestSite.Url + "/" + path, "Records", UploadType.OverwriteIfExists, metadata);
            Assert.Contains("Pages", result.MetadataError());
            Assert.Contains("Approved", result.MetadataError());
            Assert.Contains("DueDate", result.MetadataError());
            Assert.Contains("Missing Field", result.MetadataError());
            Assert.Equal("Still written", TestSite.Value(connector.DownloadFileMetadata(TestSite.Url + "/" + path), "Title"));
            Assert.False(connector.GetFSObjectStatus(path).FileStatus.IsCheckedOut);

            metadata = new MetadataCollection();
            // An unknown content type is reported by name in MetadataError instead of failing the
            // upload.
            metadata.SetContentType("No Such Type");
            result = connector.UploadFile(TestSite.LocalFile("bad"), TestSite.Url + "/" + path, "Records", UploadType.OverwriteIfExists, metadata);
            Assert.Contains("No Such Type", result.MetadataError());
            // A lookup id that the list does not have is reported with that id.
            metadata.Add(factory.CreateLookupMetadataCollectionItem("Color Refs", new[] { 99 }));
            result = connector.UploadFile(TestSite.LocalFile("bad"), TestSite.Url + "/" + path, "Records", UploadType.OverwriteIfExists, metadata);
            Assert.Contains("99", result.MetadataError());
            Assert.False(connector.GetFSObjectStatus(path).FileStatus.IsCheckedOut);
        }

        [Fact]
        public void UpdateMetadataChecksTheFileOutWritesAndChecksItIn()
        {
            string path = TestSite.Unique("Records/update") + ".txt";
            connector.UploadFile(TestSite.LocalFile("x"), TestSite.Url + "/" + path, "Records", UploadType.OverwriteIfExists, null);
            IMetadataCollection metadata = new MetadataCollection();
            metadata.SetContentType("Record");
            metadata.Add("Status", "Draft", MetadataFieldType.Choice);
            // UpdateMetadata returns true, and the file ends checked in at the new version, here
            // 2.0 from 1.0.
            Assert.True(connector.UpdateMetadata("Records", TestSite.Url + "/" + path, metadata, UploadType.IncrementMajorVersion));
            Assert.Equal("Draft", TestSite.Value(connector.DownloadFileMetadata(TestSite.Url + "/" + path), "Status"));
            IFileStatus status = connector.GetFSObjectStatus(path).FileStatus;
            Assert.Equal(2, status.MajorVersion);
            Assert.False(status.IsCheckedOut);

            metadata.Add(factory.CreateTaxonomyMetadataCollectionItem("Shades", new[] { Guid.NewGuid().ToString() }));
            // A random term id makes UpdateMetadata throw instead of reporting, and the file is
            // still not checked out afterwards. The same holds for an unknown library.
            Assert.ThrowsAny<Exception>(() => connector.UpdateMetadata("Records", TestSite.Url + "/" + path, metadata, UploadType.IncrementMajorVersion));
            Assert.False(connector.GetFSObjectStatus(path).FileStatus.IsCheckedOut);
            Assert.ThrowsAny<Exception>(() => connector.UpdateMetadata("Nowhere", TestSite.Url + "/" + path, metadata, UploadType.IncrementMajorVersion));
            Assert.False(connector.GetFSObjectStatus(path).FileStatus.IsCheckedOut);
        }

        [Fact]
        public void DownloadFileMetadataExtGivesTheAdditionalMetadata()
        {
            string path = TestSite.Unique("Records/ext") + ".txt";
            connector.UploadFile(TestSite.LocalFile("12345"), TestSite.Url + "/" + path, "Records", UploadType.OverwriteIfExists, Record());
            IAdditionalMetadata additional;
            // The out parameter gives values keyed by System.* and Microsoft.SharePoint.* names,
            // each read through a typed getter.
            IMetadataCollection read = connector.DownloadFileMetadataExt(TestSite.Url + "/" + path, out additional);
            Assert.Equal("Record", read.GetContentType());
            // System.Size is the file length as a long, and "12345" is 5 bytes.
            Assert.Equal(5L, additional.GetValue("System.Size").GetLong());
            Assert.Equal(VariantType.DateTime, additional.GetValue("System.DateCreated").GetVariantType());
            Assert.True(additional.GetValue("System.DateModified").GetDateTime() >= additional.GetValue("System.DateCreated").GetDateTime());
            Assert.Equal("Quarterly report", additional.GetValue("System.Title").GetString());
            Assert.Equal("Alice Admin", additional.GetValue("Microsoft.SharePoint.Author").GetString());
            Assert.Equal("Alice Admin", additional.GetValue("Microsoft.SharePoint.Editor").GetString());
            // ItemVersion is read with UnicodeStr rather than GetString.
            Assert.Equal("1.0", additional.GetValue("Microsoft.SharePoint.ItemVersion").UnicodeStr());
            Assert.Equal("Record", additional.GetValue("Microsoft.SharePoint.ContentType").GetString());
            Assert.Equal("Final", additional.GetValue("Microsoft.SharePoint.ContentTypeField.Status").GetString());
            // Content type fields appear under their display name with spaces removed, so Color
            // Refs becomes ColorRefs.
            Assert.Equal("1:Red,3:Blue", additional.GetValue("Microsoft.SharePoint.ContentTypeField.ColorRefs").GetString());
            // The key list has no check-in comment entry for this file.
            Assert.DoesNotContain("Microsoft.SharePoint.CheckInComment", additional.GetKeys());
        }

        [Fact]
        public void GetListContentTypesGivesTypedEditableFields()
        {
            IContentTypes types = connector.GetListContentTypes("Records");
            IContentType record = Enumerable.Range(0, types.Count()).Select(types.Item).Single(t => t.GetName() == "Record");
            Assert.StartsWith("0x0101", record.Id());
            var fields = Enumerable.Range(0, record.Fields().Count()).Select(record.Fields().Item).ToList();
            // Fields come in the content type's order, with Title first. Each field is an object
            // of the interface for its kind, so the casts below read settings specific to that
            // kind.
            Assert.Equal(new[] { "Title", "Notes", "Status", "Pages", "Price", "Approved", "Due Date", "Link", "Color Refs", "Shades" }, fields.Select(f => f.ExternalName));
            Assert.Equal(new[] { "Draft", "Final" }, ((IChoiceField)fields[2]).PossibleValues);
            Assert.Equal(4, ((IMultiLineField)fields[1]).NumberOfLines);
            Assert.Equal(1000, ((INumberField)fields[3]).MaximumValue);
            Assert.Equal(1031, ((ICurrencyField)fields[4]).LCID);
            Assert.IsAssignableFrom<IBooleanField>(fields[5]);
            Assert.True(((IDateTimeField)fields[6]).DateOnly);
            Assert.False(((IUrlField)fields[7]).ShowAsImage);
            Assert.True(((ILookupField)fields[8]).AllowMultipleValues);
            // The taxonomy field points at the term set id read from site.xml.
            Assert.Equal(shadesTermSet, ((ITaxonomyField)fields[9]).TermSetId);
            Assert.Equal(255, ((ISingleLineField)fields[0]).MaxLength);
        }

        [Fact]
        public void GetLookupValuesGivesEachItemOfTheList()
        {
            // Lookup values are fetched by the list id from site.xml and the name of the field to
            // show.
            string colors = (string)site.Element("Web").Elements("List").Single(l => (string)l.Attribute("Title") == "Colors").Attribute("Id");
            ILookupValueCollection values = connector.GetLookupValues(colors, "Title");
            Assert.Equal(new[] { "1:Red", "2:Green", "3:Blue" }, values.Cast<ILookupValue>().Select(v => v.Id + ":" + v.Value));
            // An unknown list id gives null instead of an exception.
            Assert.Null(connector.GetLookupValues(Guid.NewGuid().ToString(), "Title"));
        }

        [Fact]
        public void GetTaxonomyTermSetGivesTheTermsAtEveryLevel()
        {
            ITaxonomyTermSet set = connector.GetTaxonomyTermSet(shadesTermSet);
            Assert.Equal(shadesTermSet, set.Id);
            Assert.Equal("Colors", set.Name);
            var terms = set.Terms.Cast<ITaxonomyTerm>().ToList();
            // Terms at every level come back in one flat list, with each child right after its
            // parent. Path joins the names of a term's ancestors and the term itself with
            // semicolons.
            Assert.Equal(new[] { "Red", "Red;Dark Red", "Green" }, terms.Select(t => t.Path));
            Assert.Equal(new[] { "Red", "Dark Red", "Green" }, terms.Select(t => t.Name));
            Assert.Equal(darkRed, terms[1].Id);
            // Labels are pairs of a language id and a text.
            Assert.Equal(new[] { "1033:Red", "1031:Rot" }, terms[0].Labels);
        }
    }
}
