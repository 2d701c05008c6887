/*
 * Taxonomy counterparts of the lookup types: a term id and label pair, and a metadata item that
 * holds a collection of such values for one field. The item accepts an existing collection,
 * SharePoint TaxonomyFieldValue objects or an encoded string. Its Value() re-encodes the
 * collection through TaxonomyTools on each call.
 */
using Microsoft.SharePoint.Client.Taxonomy;
using System.Collections.Generic;

namespace SPConnectorLib
{
    class TaxonomyValue : ITaxonomyValue
    {
        public TaxonomyValue()
        {
        }
        public TaxonomyValue(TaxonomyFieldValue sp)
        {
            this.TermGuid = sp.TermGuid;
            this.Label = sp.Label;
        }
        public string TermGuid { get; set; }
        public string Label { get; set; }
    }

    class TaxonomyMetadataCollectionItem : ITaxonomyMetadataCollectionItem
    {
        string fieldName;
        ITaxonomyValueCollection values;

        public TaxonomyMetadataCollectionItem(string _fieldName, ITaxonomyValueCollection _values = null)
        {
            fieldName = _fieldName;
            // A null collection is replaced with a new one so that TaxonomyValues is never null.
            values = _values ?? new TaxonomyValueCollection();
        }
        public TaxonomyMetadataCollectionItem(string _fieldName, IEnumerable<TaxonomyFieldValue> sp)
        {
            fieldName = _fieldName;
            values = new TaxonomyValueCollection(sp);
        }
        public TaxonomyMetadataCollectionItem(string _fieldName, string _values)
        {
            fieldName = _fieldName;
            // Decoding here and encoding in Value() both go through TaxonomyTools, so the string
            // must follow that helper's format.
            values = TaxonomyTools.DecodeValues(_values);
        }

        public string Name()
        {
            return fieldName;
        }
        public string Value()
        {
            return TaxonomyTools.EncodeValues(values);
        }
        public MetadataFieldType Type()
        {
            return MetadataFieldType.Taxonomy;
        }

        public ITaxonomyValueCollection TaxonomyValues { get { return values; } }
    }
}
