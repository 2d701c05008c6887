/*
 * Holds the editable field definitions of a list and exposes them by count and index. The list is
 * either built from a SharePoint client field collection or filled one definition at a time
 * through Add.
 */
using System.Collections.Generic;


namespace SPConnectorLib
{
	class MetadataFields : IMetadataFields
	{
		private List<IField> metadataFields = new List<IField>();

		// Create empty collection of metadata definitions
		public MetadataFields()
        {
        }

        // Create collection of metadata definitions from SharePoint Client FieldCollection
        public MetadataFields(Microsoft.SharePoint.Client.FieldCollection fieldCollection)
        {
            foreach (Microsoft.SharePoint.Client.Field field in fieldCollection)
            {
                // skip fileds which can't be edited
                if (field.ReadOnlyField || field.Hidden) continue;

				// Fields whose kind the factory does not map come back as null and are left out,
				// so Count can be smaller than the number of editable fields.
				MetadataField newField = ObjectFactory.CreateMetadataFieldFromSharepoint(field);
				if (newField != null)
                {
                    metadataFields.Add(newField);
                }


            }

        }

		#region IMetadataFields members

		public int Count()
        {
            return metadataFields.Count;
        }

        public IField Item(int index)
        {
            // The index is zero-based, and an index outside the list throws from the underlying
            // List.
            return metadataFields[index];
        }

        public void Add(IField newField)
        {
            if (newField == null)
            {
                throw new System.ArgumentNullException("newField");
            }

            metadataFields.Add(newField);
        }

		#endregion
	}
}
