/*
 * Describes a lookup metadata field: whether it takes several values, the internal name of the
 * looked-up field and the target list id, read from a SharePoint FieldLookup.
 */
using Microsoft.SharePoint.Client;

namespace SPConnectorLib
{
    class LookupField : MetadataField, ILookupField
    {
        public bool AllowMultipleValues { get; set; }
        public string LookupFieldInternalName { get; set; }
        public string LookupListGuid { get; set; }

        /// <summary>
        /// The parameterless form leaves the field name and the list id null.
        /// </summary>
        public LookupField() : base(MetadataFieldType.Lookup)
        {
            this.AllowMultipleValues = false;
        }

        public LookupField(Field field) : base(field)
        {
            var spField = field as FieldLookup;
            this.AllowMultipleValues = spField.AllowMultipleValues;
            this.LookupFieldInternalName = spField.LookupField;
            this.LookupListGuid = spField.LookupList;
        }
    }
}
