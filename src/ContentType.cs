/*
 * Wraps SharePoint content types as objects holding an id, a name and their fields, either built
 * empty from a name or copied from a server content type. ContentTypes collects such wrappers and
 * leaves out the source-file content type.
 */
using System;
using Microsoft.SharePoint.Client;

namespace SPConnectorLib
{
	class ContentType : IContentType
	{
		string id;
		string name;
		MetadataFields fields;

		/// <summary>
		/// A content type built from a name has a null id and an empty field collection.
		/// </summary>
		public ContentType(string _name) {
			id = null;
			name = _name;
			fields = new MetadataFields();
		}
		public ContentType(Microsoft.SharePoint.Client.ContentType contentType) {
			id = contentType.Id.StringValue;
			name = contentType.Name;
			// Every wrapped server content type costs one query to load its fields.
			contentType.Context.Load(contentType.Fields);
			contentType.Context.ExecuteQuery();
			fields = new MetadataFields(contentType.Fields);
		}

		public IMetadataFields Fields() {
			if (fields == null) {
				throw new Exception("Fields have not been initialized");
			}
			return fields;
		}

		public string GetName() { return name; }
		public string Id() { return id; }

		/// <summary>
		/// Matches internal names case-insensitively; the first match wins, and null is returned
		/// when none matches.
		/// </summary>
		internal IField GetFieldByInternalName(string name)
		{
			for (int i = 0; i < fields.Count(); i++)
			{
				IField field = fields.Item(i);
				if (field.InternalName.Equals(name, StringComparison.InvariantCultureIgnoreCase))
					return field;
			}
			return null;
		}
	}


	class ContentTypes : IContentTypes
	{
		System.Collections.Generic.List<IContentType> contentTypes = new System.Collections.Generic.List<IContentType>();

		public ContentTypes() { }
		public ContentTypes(ContentTypeCollection spContentTypes) {
			foreach (Microsoft.SharePoint.Client.ContentType ct in spContentTypes) {
				if (ct.Name == SourceFilesSupport.SourceFileContentTypeName) continue; // The Source File Content Type should be hidden to the user
				contentTypes.Add(new ContentType(ct));
			}
		}

		public int Count() { return contentTypes.Count; }
		public IContentType Item(int index) { return contentTypes[index]; }
		public void Add(IContentType newContentType) {
			if (newContentType == null) { throw new ArgumentNullException("Invalid content type."); }
			contentTypes.Add(newContentType);
		}
	}
}
