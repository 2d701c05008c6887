/*
 * Describes a field through settable properties and converts between SharePoint's FieldType and
 * MetadataFieldType in both directions. The Field constructor copies name, title, required flag,
 * default, validation formula and message, and description, then derives Type from the SharePoint
 * field. The type-only constructor sets Type alone. Taxonomy fields have no FieldType of their
 * own, so they are recognised through TaxonomyField.IsAnyTaxonomyField when reading and sent back
 * as FieldType.Invalid when converting the other way.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using System;

namespace SPConnectorLib {
    internal abstract class MetadataField : IField {
        /// <summary>
        /// Other properties keep their defaults here, null for strings and false for Required,
        /// until set through the setters.
        /// </summary>
        public MetadataField(MetadataFieldType type) {
            this.Type = type;
        }
        /// <summary>
        /// The Field's properties are read directly, so with the SharePoint client object model
        /// they must already be loaded or access throws.
        /// </summary>
        public MetadataField(Field field) {
            InternalName = field.InternalName;
            ExternalName = field.Title;
            // Kinds the switch does not list come back as Unsupported rather than failing.
            Type = SpFieldTypeToInternalFieldType(field);
            Required = field.Required;
            DefaultValue = field.DefaultValue;
            ValidationFormula = field.ValidationFormula;
            ValidationMessage = field.ValidationMessage;
            Description = field.Description;
        }

        public string InternalName { get; set; }

        public string ExternalName { get; set; }

        public MetadataFieldType Type { get; set; }

        public bool Required { get; set; }

        public string DefaultValue { get; set; }

        public string ValidationFormula { get; set; }

        public string ValidationMessage { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Listed kinds map one to one, with Note becoming MultiLine and Text becoming SingleLine;
        /// any other kind, such as Computed or User, leaves the switch and ends as Unsupported.
        /// </summary>
        internal static MetadataFieldType SpFieldTypeToInternalFieldType(Field field) {

            switch(field.FieldTypeKind) {
                case FieldType.Boolean:
                    return MetadataFieldType.Boolean;
                case FieldType.Choice:
                    return MetadataFieldType.Choice;
                case FieldType.MultiChoice:
                    return MetadataFieldType.MultiChoice;
                case FieldType.Currency:
                    return MetadataFieldType.Currency;
                case FieldType.DateTime:
                    return MetadataFieldType.DateTime;
                case FieldType.Integer:
                    return MetadataFieldType.Integer;
                case FieldType.Number:
                    return MetadataFieldType.Number;
                case FieldType.Note:
                    return MetadataFieldType.MultiLine;
                case FieldType.Text:
                    return MetadataFieldType.SingleLine;
                case FieldType.URL:
                    return MetadataFieldType.URL;
                case FieldType.Lookup:
                    return MetadataFieldType.Lookup;
                // Taxonomy fields report FieldType.Invalid, so IsAnyTaxonomyField separates them
                // from other Invalid fields, which break out and become Unsupported.
                case FieldType.Invalid:
                    if (TaxonomyField.IsAnyTaxonomyField(field)) {
                        return MetadataFieldType.Taxonomy;
                    }
                    break;
            }
            return MetadataFieldType.Unsupported;

        }
        /// <summary>
        /// Reverses the map above, except that Taxonomy returns FieldType.Invalid because
        /// SharePoint has no dedicated kind for it.
        /// </summary>
        internal static FieldType InternalFieldTypeToSpFieldType(MetadataFieldType fieldType) {
            switch (fieldType) {
                case MetadataFieldType.Boolean:
                    return FieldType.Boolean;
                case MetadataFieldType.Choice:
                    return FieldType.Choice;
                case MetadataFieldType.MultiChoice:
                    return FieldType.MultiChoice;
                case MetadataFieldType.Currency:
                    return FieldType.Currency;
                case MetadataFieldType.DateTime:
                    return FieldType.DateTime;
                case MetadataFieldType.Integer:
                    return FieldType.Integer;
                case MetadataFieldType.Number:
                    return FieldType.Number;
                case MetadataFieldType.MultiLine:
                    return FieldType.Note;
                case MetadataFieldType.SingleLine:
                    return FieldType.Text;
                case MetadataFieldType.URL:
                    return FieldType.URL;
                case MetadataFieldType.Lookup:
                    return FieldType.Lookup;
                case MetadataFieldType.Taxonomy:
                    return FieldType.Invalid;
            }
            // Unsupported and any value not listed end here, so for example converting
            // MetadataFieldType.Unsupported throws instead of returning a kind.
            throw new ArgumentOutOfRangeException("fieldType");
        }
    }
}
