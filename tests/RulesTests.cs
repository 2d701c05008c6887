/*
 * Exercises the static helpers in SPConnectorLib.Tools and the types built on them, with no site
 * involved. Covered are path joining and splitting, splitting strings at the first separator,
 * table escaping, the meta-info parser, Variant formatting, CAML query views and field schema XML.
 * Each test calls the helpers directly and checks the returned strings, numbers or parsed XML, so
 * the exact exception types thrown on bad input are part of what is tested.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using SPConnectorLib.Tools;
using Xunit;

namespace SPConnectorLib.Tests
{
    public class RulesTests
    {
        [Fact]
        public void PathToolsJoinAndSplitPaths()
        {
            // MergePath puts exactly one '/' between the parts; an empty first part returns the
            // second part unchanged, and a leading '/' on the second part is not doubled.
            Assert.Equal("n/d/site/Lib/x", PathTools.MergePath("n/d/site", "Lib/x"));
            Assert.Equal("", PathTools.MergePath("", ""));
            Assert.Equal("a", PathTools.MergePath("", "a"));
            Assert.Equal("http://srv/sites/a", PathTools.MergePath("http://srv", "/sites/a"));
            Assert.Equal("/a/b", PathTools.ParentPath("/a/b/c.txt"));
            // A path with no '/' has an empty parent, and its leaf is the whole string.
            Assert.Equal("", PathTools.ParentPath("c.txt"));
            Assert.Equal("c.txt", PathTools.LeafPart("/a/b/c.txt"));
            Assert.Equal("c.txt", PathTools.LeafPart("c.txt"));
            // RelativePath strips the base and the '/' after it, with or without a trailing '/' on
            // the base and for the root base "/".
            Assert.Equal("Lib/x", PathTools.RelativePath("/sites/a/Lib/x", "/sites/a"));
            Assert.Equal("Lib", PathTools.RelativePath("/Lib", "/"));
            Assert.Equal("Lib/x", PathTools.RelativePath("http://srv/sites/a/Lib/x", "http://srv/sites/a/"));
            Assert.Equal("http://srv/a", PathTools.AppendHttpPrefixIfNeeded("srv/a"));
            Assert.Equal("https://srv/a", PathTools.AppendHttpPrefixIfNeeded("https://srv/a"));
        }

        [Fact]
        public void StringToolsSplitAtTheFirstSeparator()
        {
            // Only the first ':' splits the string, so later colons stay in the remainder; with no
            // separator, Left returns the whole string and WithoutLeft returns an empty one.
            Assert.Equal("5", "5:a:b".Left(':'));
            Assert.Equal("a:b", "5:a:b".WithoutLeft(':'));
            Assert.Equal("5", "5".Left(':'));
            Assert.Equal("", "5".WithoutLeft(':'));
            Assert.Equal("a,b", new[] { "a", "b" }.StringJoin(','));
        }

        [Fact]
        public void TableStringEscaperRefusesMalformedInput()
        {
            // '%' is the escape character, and ',' is written as "%c".
            var escaper = new TableStringEscaper('%', new Dictionary<char, char>() { { ',', 'c' } });
            // An unknown code after '%', or a '%' at the very end, throws FormatException instead
            // of being passed through.
            Assert.Throws<FormatException>(() => escaper.Unescape("a%x"));
            Assert.Throws<FormatException>(() => escaper.Unescape("a%"));
            // Mapping a character to the escape character itself is rejected at construction.
            Assert.Throws<ArgumentException>(() => new TableStringEscaper('%', new Dictionary<char, char>() { { ',', '%' } }));
            // An id part that is not a number, as in "x:1", throws FormatException.
            Assert.Throws<FormatException>(() => LookupColumnTools.DecodeValues("x:1"));
        }

        [Fact]
        public void MetaInfoParserTakesTheValueAfterTheType()
        {
            // Entries are separated by CRLF and written as name:type|value; the value is
            // everything after '|', so the colon in the title is kept.
            var parser = new MetaInfoParser("vti_title:SW|Report: final\r\nvti_lastwidth:IW|640\r\nwic_XResolution:DW|96,5\r\nvti_lastheight:IW|tall");
            Assert.Equal("Report: final", parser.GetTitle());
            Assert.Equal(640, parser.GetImageWidth());
            // The DW value "96,5" is read as 96.5, with the comma taken as the decimal separator.
            Assert.Equal(96.5, parser.GetImageResolutionX());
            // A value that does not parse, such as "tall" for an IW entry, gives null, and so does
            // an entry that is missing.
            Assert.Null(parser.GetImageHeight());
            Assert.Null(parser.GetSubject());
        }

        [Fact]
        public void VariantKeepsItsTypeAndFormatsInvariantly()
        {
            // Formatting uses lowercase booleans, a '.' decimal point and a sortable date without
            // time zone, and an empty Variant gives "".
            Assert.Equal("true", new Variant(true).UnicodeStr());
            Assert.Equal("2.5", new Variant(2.5).UnicodeStr());
            Assert.Equal("2020-01-02T03:04:05", new Variant(new DateTime(2020, 1, 2, 3, 4, 5)).UnicodeStr());
            Assert.Equal("", new Variant().UnicodeStr());
            // A Variant holding an int does not widen to long; reading an empty Variant throws
            // ArgumentNullException, and a float constructor is not implemented.
            Assert.Throws<InvalidCastException>(() => new Variant(5).GetLong());
            Assert.Throws<ArgumentNullException>(() => new Variant().GetInt());
            Assert.Throws<NotImplementedException>(() => new Variant(1.5f));
        }

        [Fact]
        public void CamlQueryViewsFilterOnlyWhereTheScopeDoesNot()
        {
            // For files with no path and no recursion, the FilesOnly scope already selects the
            // objects, so no Where element is written; results are ordered by FileRef.
            XElement files = XElement.Parse(CamlQueryView.FilteredAndOrderedByFileRef(FSObjectType.File, null, false, null).ToString());
            Assert.Equal("FilesOnly", (string)files.Attribute("Scope"));
            Assert.Null(files.Element("Query").Element("Where"));
            Assert.Equal("FileRef", (string)files.Element("Query").Element("OrderBy").Element("FieldRef").Attribute("Name"));

            // For folders under a path with recursion, the scope is RecursiveAll and the Where
            // element combines an Eq on "1" with BeginsWith on the path.
            XElement folders = XElement.Parse(CamlQueryView.FilteredAndOrderedByFileRef(FSObjectType.Folder, "/L/a", true, new[] { "ID" }).ToString());
            Assert.Equal("RecursiveAll", (string)folders.Attribute("Scope"));
            XElement and = folders.Element("Query").Element("Where").Element("And");
            Assert.Equal("1", and.Element("Eq").Element("Value").Value);
            Assert.Equal("/L/a", and.Element("BeginsWith").Element("Value").Value);

            // The row limit is written as a paged RowLimit.
            XElement paged = XElement.Parse(CamlQueryView.RecursiveAllOrderedByID(null, 2000).ToString());
            Assert.Equal("2000", paged.Element("RowLimit").Value);
            Assert.Equal("TRUE", (string)paged.Element("RowLimit").Attribute("Paged"));
        }

        [Fact]
        public void FieldDefinitionWritesEachTypesSchema()
        {
            // A multi-valued lookup maps to LookupMulti, pointing at Self with Title shown and
            // Mult set, and has no Name attribute.
            var lookup = new LookupField() { ExternalName = "Refs", AllowMultipleValues = true };
            XElement xml = FieldDefinition.Create(lookup, "G");
            Assert.Equal("LookupMulti", (string)xml.Attribute("Type"));
            Assert.Equal("Self", (string)xml.Attribute("List"));
            Assert.Equal("Title", (string)xml.Attribute("ShowField"));
            Assert.Equal("TRUE", (string)xml.Attribute("Mult"));
            Assert.Null(xml.Attribute("Name"));
            // The schema is picked by Type and not by the object's class, so a BooleanField marked
            // Choice fails the cast; taxonomy schemas throw NotImplementedException, and a null
            // field throws ArgumentNullException.
            Assert.Throws<NotImplementedException>(() => FieldDefinition.Create(new TaxonomyField(), "G"));
            Assert.Throws<InvalidCastException>(() => FieldDefinition.Create(new BooleanField() { Type = MetadataFieldType.Choice }, "G"));
            Assert.Throws<ArgumentNullException>(() => FieldDefinition.Create(null, "G"));
        }
    }
}
