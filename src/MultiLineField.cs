/*
 * Describes a multi-line text metadata field and its line count, which is six by default or read
 * from a SharePoint FieldMultiLineText.
 */
using Microsoft.SharePoint.Client;

namespace SPConnectorLib
{
    class MultiLineField : MetadataField, IMultiLineField
    {
        public int NumberOfLines { get; set; }
        public const int DefaultNumberOfLines = 6;

        public MultiLineField() : base(MetadataFieldType.MultiLine)
        {
            this.NumberOfLines = DefaultNumberOfLines;
        }

        public MultiLineField(Field field) : base(field)
        {
            var spField = field as FieldMultiLineText;
            this.NumberOfLines = spField.NumberOfLines;
        }
    }
}
