/*
 * Represents a single-choice field by reusing MultiChoiceField and setting Type to Choice after
 * each base constructor runs.
 */
using System;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;

namespace SPConnectorLib {
    internal class ChoiceField : MultiChoiceField, IChoiceField {
        public ChoiceField() {
            Type = MetadataFieldType.Choice;
        }
        public ChoiceField(Field field) : base(field) {
            Type = MetadataFieldType.Choice;
        }
    }
}
