/*
 * Describes a date/time metadata field and whether it shows dates only, defaulting to date and
 * time or read from a SharePoint FieldDateTime.
 */
using Microsoft.SharePoint.Client;

namespace SPConnectorLib
{
    class DateTimeField : MetadataField, IDateTimeField
    {
        public bool DateOnly { get; set; }

        public DateTimeField() : base(MetadataFieldType.DateTime)
        {
            this.DateOnly = false;
        }

        public DateTimeField(Field field) : base(field)
        {
            var spField = field as FieldDateTime;
            // Any display format other than DateOnly counts as date and time.
            this.DateOnly = (spField.DisplayFormat == DateTimeFieldFormatType.DateOnly);
        }
    }
}
