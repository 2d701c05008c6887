/*
 * Checks how ObjectFactory builds metadata fields, content types and collection items, and how
 * MetadataCollection adds and removes entries. Each test makes its own factory and works only
 * through the IObjectFactory and collection interfaces, so no state passes between tests. The
 * lookup and taxonomy test turns items into their one-string Value form and rebuilds them with
 * CreateMetadataCollectionItem, which pins down how separators inside labels and values are
 * escaped.
 */
using System.Linq;
using Xunit;

namespace SPConnectorLib.Tests
{
    public class ObjectFactoryTests
    {
        [Fact]
        public void CreateMetadataFieldGivesEachTypeItsClassOrNull()
        {
            IObjectFactory factory = new ObjectFactory();
            // Only the interface each result can be assigned to is checked, so any class that
            // implements it passes.
            Assert.IsAssignableFrom<IBooleanField>(factory.CreateMetadataField(MetadataFieldType.Boolean));
            Assert.IsAssignableFrom<IChoiceField>(factory.CreateMetadataField(MetadataFieldType.Choice));
            Assert.IsAssignableFrom<ICurrencyField>(factory.CreateMetadataField(MetadataFieldType.Currency));
            Assert.IsAssignableFrom<IDateTimeField>(factory.CreateMetadataField(MetadataFieldType.DateTime));
            Assert.IsAssignableFrom<INumberField>(factory.CreateMetadataField(MetadataFieldType.Number));
            Assert.IsAssignableFrom<IMultiLineField>(factory.CreateMetadataField(MetadataFieldType.MultiLine));
            Assert.IsAssignableFrom<ISingleLineField>(factory.CreateMetadataField(MetadataFieldType.SingleLine));
            Assert.IsAssignableFrom<IUrlField>(factory.CreateMetadataField(MetadataFieldType.URL));
            Assert.IsAssignableFrom<ILookupField>(factory.CreateMetadataField(MetadataFieldType.Lookup));
            Assert.IsAssignableFrom<ITaxonomyField>(factory.CreateMetadataField(MetadataFieldType.Taxonomy));
            Assert.Equal(MetadataFieldType.Taxonomy, factory.CreateMetadataField(MetadataFieldType.Taxonomy).Type);
            // Integer has no field class in the factory and gives null, as Unsupported does below,
            // so callers must check the result for null before use.
            Assert.Null(factory.CreateMetadataField(MetadataFieldType.Integer));
            // The cast throws InvalidCastException, and fails the test, unless MultiChoice yields
            // an IMultiChoiceField whose Type reports MultiChoice.
            Assert.Equal(MetadataFieldType.MultiChoice, ((IMultiChoiceField)factory.CreateMetadataField(MetadataFieldType.MultiChoice)).Type);
            Assert.Null(factory.CreateMetadataField(MetadataFieldType.Unsupported));
        }

        [Fact]
        public void ContentTypesHoldTheirFields()
        {
            IObjectFactory factory = new ObjectFactory();
            IContentTypes types = factory.CreateContentTypes();
            IContentType type = factory.CreateContentType("Invoice");
            // The field is added through Fields() before the type joins the collection, and it is
            // still found below through types.Item(0).
            type.Fields().Add(factory.CreateMetadataField(MetadataFieldType.Number));
            types.Add(type);
            Assert.Equal("Invoice", types.Item(0).GetName());
            // A content type made from a name alone has a null Id().
            Assert.Null(types.Item(0).Id());
            Assert.Equal(MetadataFieldType.Number, types.Item(0).Fields().Item(0).Type);
        }

        [Fact]
        public void LookupAndTaxonomyItemsGiveTheirValuesAsOneString()
        {
            IObjectFactory factory = new ObjectFactory();
            // Each lookup id is written as id, colon, value, and entries are joined with commas;
            // with no values set, ids 3 and 7 give "3:,7:".
            Assert.Equal("3:,7:", factory.CreateLookupMetadataCollectionItem("Refs", new[] { 3, 7 }).Value());
            // Null ids give an empty value collection, not a null one.
            Assert.Equal(0, factory.CreateLookupMetadataCollectionItem("Refs", null).LookupValues.Count);
            Assert.Equal(0, factory.CreateTaxonomyMetadataCollectionItem("Terms", null).TaxonomyValues.Count);
            Assert.Equal(5, factory.CreateLookupValue(5).Id);
            Assert.Equal("abc", factory.CreateTaxonomyValue("abc").TermGuid);

            ITaxonomyMetadataCollectionItem terms = factory.CreateTaxonomyMetadataCollectionItem("Terms", new[] { "g1", "g2" });
            // The label holds all three characters that carry meaning in the string form: '%', ','
            // and ':'.
            terms.TaxonomyValues.Item(1).Label = "50%, or: more";
            IMetadataCollectionItem copy = factory.CreateMetadataCollectionItem("Terms", terms.Value(), MetadataFieldType.Taxonomy);
            // '%' becomes "%%", ',' becomes "%c" and ':' becomes "%s", so "50%, or: more" is
            // written as "50%%%c or%s more", and the label is decoded back intact below.
            Assert.Equal("g1:,g2:50%%%c or%s more", copy.Value());
            var values = ((ITaxonomyMetadataCollectionItem)copy).TaxonomyValues;
            Assert.Equal(new[] { "g1", "g2" }, values.Cast<ITaxonomyValue>().Select(v => v.TermGuid));
            Assert.Equal("50%, or: more", values.Item(1).Label);

            ILookupMetadataCollectionItem lookups = factory.CreateLookupMetadataCollectionItem("Refs", new[] { 4 });
            // A lookup value containing commas, a colon and '%' must also survive the round trip
            // unchanged.
            lookups.LookupValues.Item(0).Value = "a,b:c%";
            var lookupCopy = (ILookupMetadataCollectionItem)factory.CreateMetadataCollectionItem("Refs", lookups.Value(), MetadataFieldType.Lookup);
            Assert.Equal(4, lookupCopy.LookupValues.Item(0).Id);
            Assert.Equal("a,b:c%", lookupCopy.LookupValues.Item(0).Value);
        }

        [Fact]
        public void MetadataCollectionAddsAndEmptiesFields()
        {
            IObjectFactory factory = new ObjectFactory();
            IMetadataCollection metadata = new MetadataCollection();
            metadata.SetContentType("Record");
            metadata.Add("Title", "Report", MetadataFieldType.SingleLine);
            // An item built by the factory can be added directly; it keeps its spaced name and its
            // Lookup type.
            metadata.Add(factory.CreateLookupMetadataCollectionItem("Color Refs", new[] { 1 }));
            metadata.Add("Pages", "12", MetadataFieldType.Number);
            Assert.Equal("Record", metadata.GetContentType());
            // The content type set above is not counted; only the three fields are.
            Assert.Equal(3, metadata.Count());
            Assert.Equal("Color Refs", metadata.Item(1).Name());
            Assert.Equal(MetadataFieldType.Lookup, metadata.Item(1).Type());

            // Removing by name shifts the later items down and keeps their order.
            metadata.EmptyField("Title");
            Assert.Equal(new[] { "Color Refs", "Pages" }, Enumerable.Range(0, metadata.Count()).Select(i => metadata.Item(i).Name()));
            metadata.EmptyFields();
            Assert.Equal(0, metadata.Count());
        }
    }
}
