/*
 * Describes a yes/no metadata field, built either empty or from a SharePoint client Field.
 */
using Microsoft.SharePoint.Client;

namespace SPConnectorLib
{
    class BooleanField : MetadataField, IBooleanField
    {
        public BooleanField() : base(MetadataFieldType.Boolean)
        {
        }

        public BooleanField(Field field) : base(field)
        {
        }
    }
}
