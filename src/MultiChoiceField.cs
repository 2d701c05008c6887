/*
 * Describes a multi-choice metadata field and its allowed values, empty by default or copied from
 * a SharePoint FieldMultiChoice.
 */
using Microsoft.SharePoint.Client;

namespace SPConnectorLib
{
    class MultiChoiceField : MetadataField, IMultiChoiceField
    {
        public string[] PossibleValues { get; set; }
        public MultiChoiceField() : base(MetadataFieldType.MultiChoice)
        {
            this.PossibleValues = new string[0];
        }

        public MultiChoiceField(Field field) : base(field)
        {
            var spField = field as FieldMultiChoice;
            // Cloning keeps later edits to PossibleValues away from the source field's array.
            this.PossibleValues = (string[])(spField.Choices.Clone());
        }
    }
}
