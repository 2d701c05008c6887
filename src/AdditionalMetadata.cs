/*
 * Collects a file's metadata from a SharePoint list item into a map keyed by well-known property
 * names, with each value wrapped in a Variant. The constructor fills the map in one pass, in this
 * order: system properties read from the item, document and image properties parsed from the
 * item's "MetaInfo" text, SharePoint properties, and then one entry for each content type field.
 * Callers read the map back through GetKeys and GetValue.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace SPConnectorLib
{
    public class AdditionalMetadata: IAdditionalMetadata
    {
        /// <summary>
        /// Holds at most one value per name. Absent or empty source values are never added, so such
        /// a name is missing rather than mapped to an empty Variant.
        /// </summary>
        private Dictionary<string, Variant> fileMetaInfo = new Dictionary<string, Variant>();
 
        /// <summary>
        /// Only names whose values were actually stored appear here, so this tells callers which
        /// names GetValue can answer.
        /// </summary>
        public string[] GetKeys()
        {
            return fileMetaInfo.Keys.ToArray();
        }

        public IVariant GetValue(string key)
        {
            // Throws KeyNotFoundException for any name that was skipped during construction.
            return fileMetaInfo[key];
        }
        

        internal AdditionalMetadata(ListItem item, ContentType contentType)
        {
            // The "MetaInfo" field must be present and non-null, because ToString is called on it
            // directly.
            MetaInfoParser metadataParser = new MetaInfoParser(item.FieldValues["MetaInfo"].ToString());

            setFileMetaInfo("System.Size",item.GetFileSizeExt());
            setFileMetaInfo("System.DateCreated", item.GetCreatedDateTimeExt());
            setFileMetaInfo("System.DateModified", item.GetModifiedDateTimeExt());

            setFileMetaInfo("System.Title", metadataParser.GetTitle());
            setFileMetaInfo("System.Subject", metadataParser.GetSubject());
            setFileMetaInfo("System.Author", metadataParser.GetAuthor());
            setFileMetaInfo("System.Keywords", metadataParser.GetKeywords());
            setFileMetaInfo("System.Comment", metadataParser.GetComments());

            setFileMetaInfo("System.Image.HorizontalSize", metadataParser.GetImageWidth());
            setFileMetaInfo("System.Image.VerticalSize", metadataParser.GetImageHeight());
            setFileMetaInfo("System.Image.HorizontalResolution", metadataParser.GetImageResolutionX());
            setFileMetaInfo("System.Image.VerticalResolution", metadataParser.GetImageResolutionY());
            
            setFileMetaInfo("Microsoft.SharePoint.Author", item.GetCreatedByUserExt());
            setFileMetaInfo("Microsoft.SharePoint.Editor", item.GetModifiedByUserExt());
            setFileMetaInfo("Microsoft.SharePoint.CheckInComment", item.GetCheckInCommentExt());
            setFileMetaInfo("Microsoft.SharePoint.ItemVersion", item.GetUIVersionStringExt());
            setFileMetaInfo("Microsoft.SharePoint.ContentType", contentType.GetName());
            
            // Field keys carry the ContentTypeField prefix, so they cannot clash with the fixed
            // names above. If an internal name repeats, the later entry replaces the earlier one.
            for (int index = 0; index < contentType.Fields().Count(); index++)
            {
                var field = contentType.Fields().Item(index);
                setFileMetaInfo("Microsoft.SharePoint.ContentTypeField." + field.InternalName, field, item.FieldValues[field.InternalName]);
            }
        }

        private void setFileMetaInfo(string wellKnownName, Variant value)
        {
            // there is only one value per key, we must replace the old one
            if (fileMetaInfo.ContainsKey(wellKnownName))
            {
                fileMetaInfo.Remove(wellKnownName);
            }
            fileMetaInfo.Add(wellKnownName, value);
        }

        private void setFileMetaInfo<T>(string wellKnownName, T value) where T: struct
        {
            setFileMetaInfo(wellKnownName, new Variant(value));
        }

        /// <summary>
        /// A nullable result with no value leaves the name unset instead of storing a default.
        /// </summary>
        private void setFileMetaInfo<T>(string wellKnownName, T? value) where T: struct
        {
            if (value != null)
            {
                setFileMetaInfo(wellKnownName, value.Value);
            }
        }

        private void setFileMetaInfo(string wellKnownName, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                setFileMetaInfo(wellKnownName, new Variant(value));
            }
        }

        private void setFileMetaInfo(string wellKnownName, IField field, object value)
        {
            if (value != null)
            {
                setFileMetaInfo(wellKnownName, MetadataCollection.CreateItem(field, value).Value());
            }
        }
    }
}
