/*
 * Builds the XML schema for a SharePoint field (a Field element) from a metadata field description
 * and a group name. Create reads the field's Type, casts the object to the matching interface
 * through CheckCast, and passes it to a type-specific overload. Each overload starts from
 * CreateBaseDefinition, which sets the shared attributes and the Validation and Default children,
 * then adds its own Type attribute and any type-specific attributes or CHOICES children. Integer
 * fields skip the cast and use only the shared properties. Unsupported or unknown types throw
 * NotImplementedException.
 */
using System;
using System.Xml.Linq;

namespace SPConnectorLib
{
    internal static class FieldDefinition
    {
        /// <summary>
        /// The returned element is the caller's to serialize; FieldTools.createFieldImpl passes its
        /// ToString() output to AddFieldAsXml.
        /// </summary>
        public static XElement Create(IField field, string group)
        {
            if (field == null)
            {
                throw new ArgumentNullException("Metadata field object is null");
            }

            // Both the Type value and the object's interface must agree: a field whose Type is
            // Choice but which does not implement IChoiceField fails in CheckCast with
            // InvalidCastException instead of producing XML.
            switch (field.Type)
            {
                case (MetadataFieldType.Boolean):
                    return CreateFieldDefinition(CheckCast<IBooleanField>(field), group);
                case (MetadataFieldType.Choice):
                    return CreateFieldDefinition(CheckCast<IChoiceField>(field), group);
                case (MetadataFieldType.Currency):
                    return CreateFieldDefinition(CheckCast<ICurrencyField>(field), group);
                case (MetadataFieldType.DateTime):
                    return CreateFieldDefinition(CheckCast<IDateTimeField>(field), group);
                case (MetadataFieldType.Integer):
                    // Integer has no dedicated interface, so the plain IField is used and only the
                    // base properties plus Type reach the XML.
                    return CreateIntegerFieldDefinition(field, group);
                case (MetadataFieldType.Number):
                    return CreateFieldDefinition(CheckCast<INumberField>(field), group);
                case (MetadataFieldType.MultiLine):
                    return CreateFieldDefinition(CheckCast<IMultiLineField>(field), group);
                case (MetadataFieldType.MultiChoice):
                    return CreateFieldDefinition(CheckCast<IMultiChoiceField>(field), group);
                case (MetadataFieldType.SingleLine):
                    return CreateFieldDefinition(CheckCast<ISingleLineField>(field), group);
                case (MetadataFieldType.URL):
                    return CreateFieldDefinition(CheckCast<IUrlField>(field), group);
                case (MetadataFieldType.Lookup):
                    return CreateFieldDefinition(CheckCast<ILookupField>(field), group);
                case (MetadataFieldType.Unsupported):
                default:
                    throw new NotImplementedException("Unsupported metadata field type: " + field.Type.ToString());
            }
        }
        /// <summary>
        /// Uses "as", so a failed cast yields null, which is turned into an InvalidCastException.
        /// The message names IField and the target interface, not the object's runtime type. Create
        /// has already rejected a null field, so null here always means a type mismatch.
        /// </summary>
        private static To CheckCast<To>(IField obj) where To : class
        {
            To to = obj as To;
            if (to == null)
            {
                throw new InvalidCastException(string.Format("Unable to cast {0} to {1}", typeof(IField).FullName, typeof(To).FullName));
            }
            return to;
        }

        /// <summary>
        /// DisplayName, Required (written as "TRUE" or "FALSE") and Group are always attempted, but
        /// XElement.SetAttributeValue omits an attribute whose value is null. So a null
        /// ExternalName or group leaves that attribute out. Name and Description are added only
        /// when non-empty.
        /// </summary>
        private static XElement CreateBaseDefinition(IField field, string group)
        {
            XElement fieldDefinition = new XElement("Field");
            fieldDefinition.SetAttributeValue("DisplayName", field.ExternalName);
            fieldDefinition.SetAttributeValue("Required", field.Required ? "TRUE" : "FALSE");
            fieldDefinition.SetAttributeValue("Group", group);

            if (!string.IsNullOrEmpty(field.InternalName))
            {
                fieldDefinition.SetAttributeValue("Name", field.InternalName);
            }

            if (!string.IsNullOrEmpty(field.Description))
            {
                fieldDefinition.SetAttributeValue("Description", field.Description);
            }

            // The Validation child is written only when a formula exists. The formula goes in as
            // CDATA, so characters such as < and & stay literal in the serialized XML. A null
            // ValidationMessage drops the Message attribute but still writes the element.
            if (!string.IsNullOrEmpty(field.ValidationFormula))
            {
                //Must be in this order
                XElement validation = new XElement("Validation");
                validation.SetAttributeValue("Message", field.ValidationMessage);
                validation.Add(new XCData(field.ValidationFormula));

                fieldDefinition.Add(validation);
            }

            // Children end up ordered Validation, then Default, then anything an overload appends
            // afterwards, such as CHOICES.
            if (!string.IsNullOrEmpty(field.DefaultValue))
            {
                fieldDefinition.Add(new XElement("Default", field.DefaultValue));
            }

            return fieldDefinition;
        }

        private static XElement CreateIntegerFieldDefinition(IField field, string group)
        {
            XElement fieldDefinition = CreateBaseDefinition(field, group);
            fieldDefinition.SetAttributeValue("Type", "Integer");

            return fieldDefinition;
        }

        private static XElement CreateFieldDefinition(IBooleanField field, string group)
        {
            XElement fieldDefinition = CreateBaseDefinition(field, group);
            fieldDefinition.SetAttributeValue("Type", "Boolean");

            return fieldDefinition;
        }

        private static XElement CreateFieldDefinition(IUrlField field, string group)
        {
            XElement fieldDefinition = CreateBaseDefinition(field, group);
            fieldDefinition.SetAttributeValue("Type", "URL");
            // ShowAsImage picks between the two URL display formats; false gives Hyperlink.
            fieldDefinition.SetAttributeValue("Format", field.ShowAsImage ? "Image" : "Hyperlink");

            return fieldDefinition;
        }

        private static XElement CreateFieldDefinition(ISingleLineField field, string group)
        {
            XElement fieldDefinition = CreateBaseDefinition(field, group);
            fieldDefinition.SetAttributeValue("Type", "Text");
            // SetAttributeValue writes the MaxLength value in its string form, e.g. 255 becomes
            // "255".
            fieldDefinition.SetAttributeValue("MaxLength", field.MaxLength);

            return fieldDefinition;
        }

        private static XElement CreateFieldDefinition(ICurrencyField field, string group)
        {
            XElement fieldDefinition = CreateBaseDefinition(field, group);
            fieldDefinition.SetAttributeValue("Type", "Currency");
            // LCID, Max and Min are written as given. No check is made that Min is below Max.
            fieldDefinition.SetAttributeValue("LCID", field.LCID);
            fieldDefinition.SetAttributeValue("Max", field.MaxValue);
            fieldDefinition.SetAttributeValue("Min", field.MinValue);

            return fieldDefinition;
        }

        private static XElement CreateFieldDefinition(IDateTimeField field, string group)
        {
            XElement fieldDefinition = CreateBaseDefinition(field, group);
            fieldDefinition.SetAttributeValue("Type", "DateTime");
            // DateOnly true gives Format="DateOnly"; otherwise both date and time are shown.
            fieldDefinition.SetAttributeValue("Format", field.DateOnly ? "DateOnly" : "DateTime");

            return fieldDefinition;
        }

        private static XElement CreateFieldDefinition(INumberField field, string group)
        {
            XElement fieldDefinition = CreateBaseDefinition(field, group);
            fieldDefinition.SetAttributeValue("Type", "Number");

            //Seems important to get a real default Max value for these. If a number is exported and value > 99999, the list column can't be created or updated with the value
            fieldDefinition.SetAttributeValue("Max", field.MaximumValue);
            // Min is written the same way as Max, from the field's own value.
            fieldDefinition.SetAttributeValue("Min", field.MinimumValue);

            return fieldDefinition;
        }

        private static XElement CreateFieldDefinition(IMultiLineField field, string group)
        {
            XElement fieldDefinition = CreateBaseDefinition(field, group);
            // Multi-line text uses the Note type, with NumLines taken from the field.
            fieldDefinition.SetAttributeValue("Type", "Note");

            fieldDefinition.SetAttributeValue("NumLines", field.NumberOfLines);

            return fieldDefinition;
        }

        private static XElement CreateFieldDefinition(IMultiChoiceField field, string group)
        {
            XElement fieldDefinition = CreateBaseDefinition(field, group);
            fieldDefinition.SetAttributeValue("Type", "MultiChoice");

            // Writes one CHOICE per possible value, in enumeration order, inside a CHOICES
            // element. An empty collection still gives an empty CHOICES element. A null collection
            // throws NullReferenceException in the foreach.
            XElement choices = new XElement("CHOICES");
            foreach (string value in field.PossibleValues)
            {
                choices.Add(new XElement("CHOICE", value));
            }

            fieldDefinition.Add(choices);

            return fieldDefinition;
        }

        private static XElement CreateFieldDefinition(IChoiceField field, string group)
        {
            XElement fieldDefinition = CreateBaseDefinition(field, group);
            // Same CHOICES layout as the multi-choice overload; only the Type attribute differs.
            fieldDefinition.SetAttributeValue("Type", "Choice");

            XElement choices = new XElement("CHOICES");
            foreach (string value in field.PossibleValues)
            {
                choices.Add(new XElement("CHOICE", value));
            }

            fieldDefinition.Add(choices);

            return fieldDefinition;
        }

        private static XElement CreateFieldDefinition(ILookupField field, string group)
        {
            XElement fieldDefinition = CreateBaseDefinition(field, group);
            // The Type is LookupMulti whatever AllowMultipleValues holds; the multi-value
            // attributes below are what differ.
            fieldDefinition.SetAttributeValue("Type", "LookupMulti");
            //UnlimitedLengthInDocumentLibrary must be defined otherwise the field will always be empty and error will occur when updating it in a library
            fieldDefinition.SetAttributeValue("List", field.LookupListGuid == null ? "Self" : field.LookupListGuid);
            // With no lookup column named, the displayed column is Title, just as List falls back
            // to Self when no list GUID is given.
            fieldDefinition.SetAttributeValue("ShowField", field.LookupFieldInternalName == null ? "Title" : field.LookupFieldInternalName);
            fieldDefinition.SetAttributeValue("UnlimitedLengthInDocumentLibrary", "TRUE");

            // When AllowMultipleValues is false, neither attribute is written, so both are absent
            // rather than FALSE.
            if (field.AllowMultipleValues)
            {
                //Looks like only one needs to be defined. But lets define both since the first one is used for CAML and the second is for the client object model
                fieldDefinition.SetAttributeValue("Mult", "TRUE");
                fieldDefinition.SetAttributeValue("AllowMultipleValues", "TRUE");
            }

            return fieldDefinition;
        }
    }
}
