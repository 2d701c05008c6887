/*
 * Checks that UpdateListContentTypes copies content types built in memory onto a library, together
 * with their fields. Field builds an in-memory field of one kind through ObjectFactory, Shown
 * finds a library's content type by name, and Fields turns a type's field collection into an
 * array. Results are read back both through the connector and through the raw client context of
 * the web.
 */
using System;
using System.Linq;
using Xunit;

namespace SPConnectorLib.Tests
{
    public class ExportTests
    {
        readonly IObjectFactory factory = new ObjectFactory();

        IField Field(MetadataFieldType type, string name, bool required = false)
        {
            IField field = factory.CreateMetadataField(type);
            field.ExternalName = name;
            field.Required = required;
            return field;
        }

        static IContentType Shown(IConnector connector, string library, string name)
        {
            IContentTypes types = connector.GetListContentTypes(library);
            // Single throws if the library has no type with that name, or more than one.
            return Enumerable.Range(0, types.Count()).Select(types.Item).Single(t => t.GetName() == name);
        }

        static IField[] Fields(IContentType type)
        {
            return Enumerable.Range(0, type.Fields().Count()).Select(type.Fields().Item).ToArray();
        }

        [Fact]
        public void UpdateListContentTypesBringsWebAndNewTypesWithTheirFields()
        {
            var connector = TestSite.Connect();
            // An empty prefix yields just a unique suffix, so these field and type names are new
            // on every run. Contract and Contract Number keep fixed names.
            string suffix = TestSite.Unique("");
            IContentTypes types = factory.CreateContentTypes();
            IContentType contract = factory.CreateContentType("Contract");
            contract.Fields().Add(Field(MetadataFieldType.SingleLine, "Contract Number", true));
            contract.Fields().Add(Field(MetadataFieldType.Boolean, "Signed" + suffix));
            types.Add(contract);
            IContentType fresh = factory.CreateContentType("Exported" + suffix);
            var kinds = new[] { MetadataFieldType.Boolean, MetadataFieldType.Choice, MetadataFieldType.Currency, MetadataFieldType.DateTime, MetadataFieldType.Number, MetadataFieldType.MultiLine, MetadataFieldType.SingleLine, MetadataFieldType.URL, MetadataFieldType.Lookup, MetadataFieldType.MultiChoice };
            // One field of each kind is added, named after the kind plus the suffix, in the order
            // of kinds. This puts Choice at index 1 and MultiChoice at index 9 for the
            // PossibleValues settings that follow.
            foreach (MetadataFieldType kind in kinds)
                fresh.Fields().Add(Field(kind, kind + suffix));
            ((IChoiceField)fresh.Fields().Item(1)).PossibleValues = new[] { "A", "B" };
            ((IMultiChoiceField)fresh.Fields().Item(9)).PossibleValues = new[] { "C", "D" };
            types.Add(fresh);

            connector.UpdateListContentTypes("Plain", types);
            IField[] contractFields = Fields(Shown(connector, "Plain", "Contract"));
            // On the library copy, Title comes before the exported fields. That shifts every index
            // by one, so Choice reads back at 2 and MultiChoice at 10.
            Assert.Equal(new[] { "Title", "Contract Number", "Signed" + suffix }, contractFields.Select(f => f.ExternalName));
            Assert.True(contractFields[1].Required);
            Assert.False(contractFields[2].Required);
            IField[] freshFields = Fields(Shown(connector, "Plain", "Exported" + suffix));
            Assert.Equal(new[] { "Title" }.Concat(kinds.Select(k => k + suffix)), freshFields.Select(f => f.ExternalName));
            // The field kinds survive the round trip, with the added Title field being single
            // line.
            Assert.Equal(new[] { MetadataFieldType.SingleLine }.Concat(kinds), freshFields.Select(f => f.Type));
            Assert.Equal(new[] { "A", "B" }, ((IChoiceField)freshFields[2]).PossibleValues);
            Assert.Equal(new[] { "C", "D" }, ((IMultiChoiceField)freshFields[10]).PossibleValues);

            var web = connector.createClientContext().Context().Web;
            // Exported columns become site columns on the web. Exactly one Contract Number exists
            // even after repeated runs, and each new column's SchemaXml carries the group shown.
            Assert.Single(web.Fields.Where(f => f.Title == "Contract Number"));
            Assert.Contains("Group=\"RS Exported Columns\"", web.Fields.Single(f => f.Title == "Signed" + suffix).SchemaXml);
            // The new content type is created on the web itself, not only on the list.
            Assert.StartsWith("0x010100", web.ContentTypes.Single(t => t.Name == "Exported" + suffix).Id.StringValue);
        }

        [Fact]
        public void UpdateListContentTypesTakesATypeThatOnlyAParentWebHolds()
        {
            // The connection targets the projects subweb, and the test name says only a parent web
            // holds Contract.
            var connector = TestSite.Connect(url: TestSite.Url + "/projects");
            IContentTypes types = factory.CreateContentTypes();
            IContentType contract = factory.CreateContentType("Contract");
            string region = TestSite.Unique("Region");
            contract.Fields().Add(Field(MetadataFieldType.SingleLine, region, true));
            types.Add(contract);
            connector.UpdateListContentTypes("Specs", types);

            IField[] fields = Fields(Shown(connector, "Specs", "Contract"));
            // The new field appears on the list's copy of Contract, with its required flag kept.
            Assert.Contains(region, fields.Select(f => f.ExternalName));
            Assert.True(fields.Single(f => f.ExternalName == region).Required);
            var web = connector.createClientContext().Context().Web;
            // Neither the field nor a Contract type is added to the subweb's own collections.
            Assert.Empty(web.Fields.Where(f => f.Title == region));
            Assert.Empty(web.ContentTypes.Where(t => t.Name == "Contract"));
        }
    }
}
