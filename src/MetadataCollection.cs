/*
 * Holds an ordered list of metadata name/value items plus an optional content type name, and is
 * exposed to COM. Items come in either as strings, which are parsed by field type, or as raw
 * SharePoint field values, which CreateItem converts. Dates become sortable strings, URLs become
 * their address, lookup and taxonomy values become items holding value collections, and anything
 * else becomes ToString text. Lookup and taxonomy items keep structured values but still report a
 * string through Value().
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
    [ComVisible(true), Guid("1b683729-78ee-444b-b869-7f88e55fca03"), ClassInterface(ClassInterfaceType.None)]
    public class MetadataCollection : IMetadataCollection
    {
        /// <summary>
        /// Duplicate names are allowed; a lookup by name returns the first match, and EmptyField
        /// removes every match.
        /// </summary>
        List<IMetadataCollectionItem> fields = new List<IMetadataCollectionItem>();

        private string contentTypeName = null;

        /// <summary>
        /// Runs when the type is registered with COM and hands the type to ComRegistrator to enable
        /// a DLL surrogate; Unregister undoes this.
        /// </summary>
        [ComRegisterFunction]
        public static void Register(Type t)
        {
            ComRegistrator.EnableDllSurrogate(t, "");
        }
        [ComUnregisterFunction]
        public static void Unregister(Type t)
        {
            ComRegistrator.DisableDllSurrogate(t);
        }

        public void SetContentType(string contentType)
        {
            contentTypeName = contentType;
        }

        public string GetContentType()
        {
            return contentTypeName;
        }

        public int Count()
        {
            return this.fields.Count;
        }
        public IMetadataCollectionItem Item(int index)
        {
            return this.fields[index];
        }

        /// <summary>
        /// Returns the first item with exactly this name, or null when none matches; being
        /// internal, it is not offered to COM clients.
        /// </summary>
        internal IMetadataCollectionItem Item(string name)
        {
            return this.fields.FirstOrDefault(f => f.Name() == name);
        }

        /// <summary>
        /// CreateItemFromString parses the string according to its type before the item is stored.
        /// </summary>
        public void Add(string name, string value, MetadataFieldType type)
        {
            fields.Add(CreateItemFromString(name, value, type));
        }

        internal void Add(IField field, object value)
        {
            fields.Add(MetadataCollection.CreateItem(field, value));
        }

        public void Add(IMetadataCollectionItem item)
        {
            fields.Add(item);
        }

        public void EmptyFields()
        {
            fields.Clear();
        }

        /// <summary>
        /// The loop walks backwards so that RemoveAt does not shift items not yet checked; for
        /// example, with names [a, b, a], removing a drops index 2 and then index 0.
        /// </summary>
        public void EmptyField(string name)
        {
            for (int index = fields.Count - 1; index >= 0; --index)
            {
                if (this.Item(index).Name().Equals(name))
                {
                    fields.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Lookup and taxonomy strings are decoded into value collections, and every other type
        /// keeps the string as given.
        /// </summary>
        public static IMetadataCollectionItem CreateItemFromString(string fieldName, string fieldValue, MetadataFieldType type)
        {
            switch(type)
            {
                case MetadataFieldType.Lookup:
                    return new LookupMetadataCollectionItem(fieldName, fieldValue);
                case MetadataFieldType.Taxonomy:
                    return new TaxonomyMetadataCollectionItem(fieldName, fieldValue);
                default:
                    return new MetadataCollectionItem(fieldName, fieldValue, type);
            }
        }

        /// <summary>
        /// Chooses a converter by the field's type and stores the result under the field's
        /// ExternalName.
        /// </summary>
        internal static IMetadataCollectionItem CreateItem(IField field, object value)
        {
            switch (field.Type)
            {
                case MetadataFieldType.DateTime:
                    return MetadataCollection.CreateDateTimeItem(field.ExternalName, value);
                case MetadataFieldType.URL:
                    return MetadataCollection.CreateUrlItem(field.ExternalName, value);
                case MetadataFieldType.Lookup:
                    return MetadataCollection.CreateLookupItem(field.ExternalName, value);
                case MetadataFieldType.Taxonomy:
                    return MetadataCollection.CreateTaxonomyItem(field.ExternalName, value);
                default:
                    return MetadataCollection.CreateDefaultItem(field.ExternalName, value, field.Type);
            }
        }
        private static IMetadataCollectionItem CreateDefaultItem(string name, object value, MetadataFieldType type)
        {
            // A null value becomes an empty string.
            return new MetadataCollectionItem(name, value?.ToString() ?? string.Empty, type);
        }
        private static IMetadataCollectionItem CreateDateTimeItem(string name, object value)
        {
            // A DateTime is written in the sortable "s" pattern, yyyy-MM-ddTHH:mm:ss, and any
            // other value falls back to ToString.
            DateTime? v = value as DateTime?;
            return v.HasValue ?
                new MetadataCollectionItem(name, v.Value.ToString("s"), MetadataFieldType.DateTime) :
                CreateDefaultItem(name, value, MetadataFieldType.DateTime);
        }
        private static IMetadataCollectionItem CreateUrlItem(string name, object value)
        {
            // Only the Url part of a FieldUrlValue is kept, and its description is dropped.
            FieldUrlValue v = value as FieldUrlValue;
            return v != null ?
                new MetadataCollectionItem(name, v.Url, MetadataFieldType.URL) :
                CreateDefaultItem(name, value, MetadataFieldType.URL);
        }
        private static IMetadataCollectionItem CreateLookupItem(string name, object value)
        {
            // Accepts an array of lookup values, or a single value wrapped as a one-element array;
            // anything else, including null, gives an item with a fresh default collection.
            FieldLookupValue[] v = value as FieldLookupValue[];
            if (v != null)
                return new LookupMetadataCollectionItem(name, v);
            FieldLookupValue sgv = value as FieldLookupValue;
            if (sgv != null)
                return new LookupMetadataCollectionItem(name, new FieldLookupValue[] { sgv });
            return new LookupMetadataCollectionItem(name, null as ILookupValueCollection);
        }
        private static IMetadataCollectionItem CreateTaxonomyItem(string name, object value)
        {
            // Handles taxonomy values the same way as lookups: a collection, a single value
            // wrapped in an array, or otherwise a fresh default collection.
            TaxonomyFieldValueCollection v = value as TaxonomyFieldValueCollection;
            if (v != null)
                return new TaxonomyMetadataCollectionItem(name, v);
            TaxonomyFieldValue sgv = value as TaxonomyFieldValue;
            if (sgv != null)
                return new TaxonomyMetadataCollectionItem(name, new TaxonomyFieldValue[] { sgv });
            return new TaxonomyMetadataCollectionItem(name, null as ITaxonomyValueCollection);
        }
    }

    /// <summary>
    /// Id and text pair for one lookup entry, either copied from a FieldLookupValue or filled in by
    /// hand.
    /// </summary>
    class LookupValue : ILookupValue
    {
        public LookupValue()
        {
        }
        public LookupValue(FieldLookupValue sp)
        {
            this.Id = sp.LookupId;
            this.Value = sp.LookupValue;
        }

        public int Id { get; set; }
        public string Value { get; set; }
    }
    /// <summary>
    /// Lookup item that keeps its values as a collection and encodes them to a string on each
    /// Value() call.
    /// </summary>
    class LookupMetadataCollectionItem : ILookupMetadataCollectionItem
    {
        string fieldName;
        ILookupValueCollection values;

        public LookupMetadataCollectionItem(string _fieldName, ILookupValueCollection _values = null)
        {
            fieldName = _fieldName;
            // A null collection is replaced so that LookupValues is never null.
            values = _values ?? new LookupValueCollection();
        }
        public LookupMetadataCollectionItem(string _fieldName, IEnumerable<FieldLookupValue> sp)
        {
            fieldName = _fieldName;
            values = new LookupValueCollection(sp);
        }
        public LookupMetadataCollectionItem(string _fieldName, string _values)
        {
            fieldName = _fieldName;
            // The string is decoded by LookupColumnTools, the same helper whose encoder Value()
            // uses.
            values = LookupColumnTools.DecodeValues(_values);
        }

        public string Name()
        {
            return fieldName;
        }
        public string Value()
        {
            return LookupColumnTools.EncodeValues(values);
        }

        public MetadataFieldType Type()
        {
            return MetadataFieldType.Lookup;
        }

        public ILookupValueCollection LookupValues { get { return values; } }
    }

    /// <summary>
    /// Generic item that stores name, string value and type as given; the parameterless constructor
    /// leaves all three at their defaults.
    /// </summary>
    class MetadataCollectionItem : IMetadataCollectionItem
    {
        string fieldName;
        string fieldValue;
        MetadataFieldType  fieldType;

        public MetadataCollectionItem(string name, string value, MetadataFieldType type)
        {
            fieldName = name;
            fieldValue = value;
            fieldType = type;
        }

        public MetadataCollectionItem()
        {
        }

        public string Name()
        {
            return fieldName;
        }
        public string Value()
        {
            return fieldValue;
        }
        public MetadataFieldType Type()
        {
            return fieldType;
        }
    }
}
