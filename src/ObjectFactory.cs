/*
 * Maps metadata field types to field definition classes and offers them through a COM-visible
 * factory, together with content types, metadata items, lookup values and taxonomy values.
 * CreateEmptyMetadataField builds a default definition for a type the caller picks.
 * CreateMetadataFieldFromSharepoint reads the limits and formats of a SharePoint client field,
 * choosing the class by its FieldTypeKind. Both return null for types they do not map. Each field
 * class takes its common data from MetadataField and copies only its own type-specific settings in
 * its constructor.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;


namespace SPConnectorLib
{
	#region Metadata field implementations

	class NumberField : MetadataField, INumberField
	{
		// Create a new empty field
		public NumberField()
			: base(MetadataFieldType.Number)
        {
			// An empty number field starts with no range restriction, spanning the whole double
			// range from Double.MinValue to Double.MaxValue.
			MaximumValue = Double.MaxValue;
            MinimumValue = Double.MinValue;
        }

        // Create metadata definition from SharePoint Client Field type
        public NumberField(Microsoft.SharePoint.Client.Field field)
            : base(field)
        {
            // CreateMetadataFieldFromSharepoint calls this for FieldType.Number, so the cast is
            // expected to yield a FieldNumber whose limits are copied once here.
            Microsoft.SharePoint.Client.FieldNumber numberField = field as Microsoft.SharePoint.Client.FieldNumber;
            MaximumValue = numberField.MaximumValue;
            MinimumValue = numberField.MinimumValue;
        }

		#region INumberField members

		public double MaximumValue { get; set; }
		public double MinimumValue { get; set; }

		#endregion
	}

	class SingleLineField : MetadataField, ISingleLineField
	{
		// Create a new empty field
        public SingleLineField()
            : base(MetadataFieldType.SingleLine)
        {
			// A new single-line field defaults to MaxPossibleLength, which is 255 characters.
			MaxLength = MaxPossibleLength;
        }

        // Create metadata definition from SharePoint Client Field type
        public SingleLineField(Microsoft.SharePoint.Client.Field field)
            : base(field)
        {
            Microsoft.SharePoint.Client.FieldText textField = field as Microsoft.SharePoint.Client.FieldText;
			MaxLength = textField.MaxLength;
        }
        
		#region ISingleLineField member

		public int MaxLength { get; set; }
        
		#endregion

		/// <summary>
		/// This is a shared, writable default. The constructor copies it, so changing it affects
		/// only fields created afterwards.
		/// </summary>
		public static int MaxPossibleLength = 255;
	}

	class TaxonomyField : LookupField, ITaxonomyField
	{
		// Create a new empty field
		public TaxonomyField()
			: base()
        {
			// Type is assigned after the LookupField base constructor has run, so it ends up as
			// Taxonomy whatever the base assigned.
			Type = MetadataFieldType.Taxonomy;
        }

        // Create metadata definition from SharePoint Client Field type
        public TaxonomyField(Microsoft.SharePoint.Client.Field field)
            : base(field)
        {
			Type = MetadataFieldType.Taxonomy;
			Microsoft.SharePoint.Client.Taxonomy.TaxonomyField tf = field as Microsoft.SharePoint.Client.Taxonomy.TaxonomyField;
			// The term set id is kept as the string form of its Guid.
			TermSetId = tf.TermSetId.ToString();
        }

        #region ITaxonomyField member

        public string TermSetId { get; set; }

        #endregion

        // Taxonomy field side
        static internal bool IsAnyTaxonomyField(Microsoft.SharePoint.Client.Field field)
        {
            return (IsSingleTaxonomyField(field) || IsMultiTaxonomyField(field));
        }

        /// <summary>
        /// A taxonomy field is recognized by FieldTypeKind Invalid together with its TypeAsString.
        /// The multi-value check below differs only in the type string it compares.
        /// </summary>
        static internal bool IsSingleTaxonomyField(Microsoft.SharePoint.Client.Field field)
        {
            return 
                (field.FieldTypeKind == Microsoft.SharePoint.Client.FieldType.Invalid) && 
                (field.TypeAsString == "TaxonomyFieldType");
        }

        static internal bool IsMultiTaxonomyField(Microsoft.SharePoint.Client.Field field)
        {
            return
                (field.FieldTypeKind == Microsoft.SharePoint.Client.FieldType.Invalid) &&
                (field.TypeAsString == "TaxonomyFieldTypeMulti");
        }
    }

    class UrlField : MetadataField, IUrlField
    {
        // Create a new empty field
        public UrlField()
            : base(MetadataFieldType.URL)
        {
			ShowAsImage = false;
		}

        // Create metadata definition from SharePoint Client Field type
        public UrlField(Microsoft.SharePoint.Client.Field field)
            : base(field)
        {
            Microsoft.SharePoint.Client.FieldUrl urlField = field as Microsoft.SharePoint.Client.FieldUrl;
			// Only the Image display format sets ShowAsImage; any other display format leaves it
			// false.
			ShowAsImage = (urlField.DisplayFormat == Microsoft.SharePoint.Client.UrlFieldFormatType.Image);
        }

        #region IUrlField members

        public bool ShowAsImage { get; set; }
        
		#endregion
	}

	#endregion

	#region COMobject factory implementation
    /// <summary>
    /// ObjectFactory implements control connection constructor
    /// functionality supplied as a COM object to be registered
    /// </summary>
	[ComVisible(true)]
	[Guid("db1d794b-f2ee-4b41-985a-a1a3f2a8009f")]
	[ClassInterface(ClassInterfaceType.None)]
	public class ObjectFactory : IObjectFactory
	{

        #region DLL surrogate registration/unregistration
        /// <summary>
        /// Hooks COM registration of this class to ComRegistrator.EnableDllSurrogate, and the
        /// unregister function below reverses it with DisableDllSurrogate.
        /// </summary>
        [ComRegisterFunction]
        public static void Register(Type t)
        {
            ComRegistrator.EnableDllSurrogate(t);
        }

        [ComUnregisterFunction]
        public static void Unregister(Type t)
        {
            ComRegistrator.DisableDllSurrogate(t);
        }
        #endregion

        #region COM Creator methods

        /// <summary>
        /// Returns null for a type that CreateEmptyMetadataField does not handle, so COM callers
        /// must check the result.
        /// </summary>
        public IField CreateMetadataField(MetadataFieldType type)
        {
            return CreateEmptyMetadataField(type);
        }

        public IContentType CreateContentType(string name)
        {
            return new ContentType(name);
        }

        public IContentTypes CreateContentTypes()
        {
            return new ContentTypes();
        }

        public IMetadataCollectionItem CreateMetadataCollectionItem(string fieldName, string fieldValue, MetadataFieldType type)
        {
            return MetadataCollection.CreateItemFromString(fieldName, fieldValue, type);
        }

        public ILookupMetadataCollectionItem CreateLookupMetadataCollectionItem(string fieldName, int[] ids)
        {
            // A null id array is treated as empty, giving an item with an empty lookup value
            // collection. Each id becomes one LookupValue, in the same order.
            if (ids == null) ids = new int[] { };
            return new LookupMetadataCollectionItem(fieldName, new LookupValueCollection(ids.Select(id => CreateLookupValue(id))));
        }

        public ITaxonomyMetadataCollectionItem CreateTaxonomyMetadataCollectionItem(string fieldName, string[] termGuids)
        {
            // A null array gives an empty taxonomy value collection. Each string becomes a
            // TaxonomyValue with that TermGuid and is not checked as a GUID here.
            if (termGuids == null) termGuids = new string[] {};
            return new TaxonomyMetadataCollectionItem(fieldName, new TaxonomyValueCollection(termGuids.Select(g => CreateTaxonomyValue(g))));
        }

        public ILookupValue CreateLookupValue(int id)
        {
            return new LookupValue() { Id = id };
        }

        public ITaxonomyValue CreateTaxonomyValue(string termGuid)
        {
            return new TaxonomyValue() { TermGuid = termGuid };
        }

        #endregion

        // internal methods
        #region internal methodss

        /// <summary>
        /// Create empty metadat field of choosen type
        /// </summary>
        internal static MetadataField CreateEmptyMetadataField(MetadataFieldType type)
        {
            // Every type not listed here returns null.
            switch (type)
            {
                case MetadataFieldType.Choice:
                    return new ChoiceField();
                case MetadataFieldType.MultiChoice:
                    return new MultiChoiceField();
                case MetadataFieldType.Currency:
                    return new CurrencyField();
                case MetadataFieldType.DateTime:
                    return new DateTimeField();
                case MetadataFieldType.Number:
                    return new NumberField();
                case MetadataFieldType.MultiLine:
                    return new MultiLineField();
                case MetadataFieldType.SingleLine:
                    return new SingleLineField();
                case MetadataFieldType.Boolean:
                    return new BooleanField();
                case MetadataFieldType.URL:
                    return new UrlField();
				case MetadataFieldType.Lookup:
					return new LookupField();
				case MetadataFieldType.Taxonomy:
					return new TaxonomyField();
				default:
                    return null;
            }
        }

        /// <summary>
        /// Create metadata filed from SharePoint Client Field
        /// </summary>
        internal static MetadataField CreateMetadataFieldFromSharepoint(
            Microsoft.SharePoint.Client.Field field)
        {
            // Dispatch is by FieldTypeKind: Note maps to MultiLineField, Text maps to
            // SingleLineField, and the other cases map to the field class of the same name. Each
            // constructor reads the matching typed SharePoint field.
            switch (field.FieldTypeKind)
            {
                case Microsoft.SharePoint.Client.FieldType.Choice:
                    return new ChoiceField(field);
                case Microsoft.SharePoint.Client.FieldType.MultiChoice:
                    return new MultiChoiceField(field);
                case Microsoft.SharePoint.Client.FieldType.Currency:
                    return new CurrencyField(field);
                case Microsoft.SharePoint.Client.FieldType.DateTime:
                    return new DateTimeField(field);
                case Microsoft.SharePoint.Client.FieldType.Number:
                    return new NumberField(field);
                case Microsoft.SharePoint.Client.FieldType.Note:
                    return new MultiLineField(field);
                case Microsoft.SharePoint.Client.FieldType.Text:
                    return new SingleLineField(field);
				case Microsoft.SharePoint.Client.FieldType.Boolean:
                    return new BooleanField(field);
				case Microsoft.SharePoint.Client.FieldType.URL:
                    return new UrlField(field);
				case Microsoft.SharePoint.Client.FieldType.Lookup:
					return new LookupField(field);
                // Taxonomy fields report Invalid, so an Invalid field becomes a TaxonomyField only
                // when its TypeAsString matches one of the taxonomy type names. Any other Invalid
                // field yields null, which MetadataFields leaves out.
                case Microsoft.SharePoint.Client.FieldType.Invalid:
                    if (TaxonomyField.IsAnyTaxonomyField(field))
                    {
                        return new TaxonomyField(field);
                    }
                    else
                    {
                        return null;
                    }
                default:
                    return null;
			}
		}
		#endregion
	}

	#endregion
}
