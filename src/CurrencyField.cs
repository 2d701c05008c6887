/*
 * Describes a currency metadata field with a locale id and an allowed value range, built either
 * with open defaults or from a SharePoint FieldCurrency.
 */
using Microsoft.SharePoint.Client;

namespace SPConnectorLib
{
    class CurrencyField : MetadataField, ICurrencyField
    {
        public int LCID { get; set; }
        public double MaxValue { get; set; }
        public double MinValue { get; set; }

        public CurrencyField() : base(MetadataFieldType.Currency)
        {
            // The full double range means no bound applies until one is set.
            this.MaxValue = double.MaxValue;
            this.MinValue = double.MinValue;
            this.LCID = 0;
        }

        public CurrencyField(Field field) : base(field)
        {
            // Callers must pass a FieldCurrency here, because the as-cast gives null for any other
            // field type.
            var spField = field as FieldCurrency;
            this.MaxValue = spField.MaximumValue;
            this.MinValue = spField.MinimumValue;
            this.LCID = spField.CurrencyLocaleId;
        }
    }
}
