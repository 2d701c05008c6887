/*
 * Queries list items through the SharePoint client object model and moves metadata between items
 * and the library's metadata collections. A folder listing first tries a CAML query filtered and
 * ordered by FileRef; if the server throttles it, the code pages through the whole list by ID and
 * filters on the client. Writing looks up each field by name, converts its text value by field
 * kind and saves everything with one Update. Reading loads the item's content type and pairs each
 * of its fields with the item's value. Each internal method ends with its own ExecuteQuery.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;

namespace SPConnectorLib
{
    /// <summary>
    /// Queries list items and reads and writes their metadata.
    /// </summary>
    internal static class ListItemTools
    {
        /// <summary>
        /// The fields that FSObjects, FSObject and PathParts read from a listed item.
        /// </summary>
        internal static string[] FSObjectViewFields = new string[] { "ID", "FileRef", "FSObjType", "Modified", "CheckoutUser", "CheckedOutTitle", "_UIVersionString" };

        /// <summary>
        /// The metadata of one item: its content type's fields, and the additional metadata when it
        /// was asked for (else null).
        /// </summary>
        internal class ListItemMetadata
        {
            /// <summary>
            /// DownloadListItemMetadata always sets this, with the content type's name and one
            /// entry per field of that content type.
            /// </summary>
            public MetadataCollection ContentTypeMetadata;
            public IAdditionalMetadata AdditionalMetadata;
        }

        /// <summary>
        /// Items under a folder, ordered by FileRef. When the list is too large for a filtered query
        /// the whole list is paged through by ID and filtered on the client.
        /// </summary>
        internal static List<ListItem> GetListItemCollectionFromListFolder(List spList, string folderServerRelativeUrl, FSObjectType objType, string namePrefix, bool recursive)
        {
            var spCtx = spList.Context;
            // The prefix is made server-relative under the folder: folder /sites/a/Lib with prefix
            // Re gives /sites/a/Lib/Re. Null means no name filter.
            string serverRelativeNamePrefix = string.IsNullOrEmpty(namePrefix) ? null : PathTools.MergePath(folderServerRelativeUrl, namePrefix);
            CamlQuery query = new CamlQuery();
            query.FolderServerRelativeUrl = folderServerRelativeUrl;
            query.ViewXml = CamlQueryView.FilteredAndOrderedByFileRef(objType, serverRelativeNamePrefix, recursive, FSObjectViewFields).ToString();
            ListItemCollection items = spList.GetItems(query);
            spCtx.Load(items);
            // Only a query that IsSPQueryThrottledException recognises falls through to the paging
            // below; any other exception propagates.
            try
            {
                spCtx.ExecuteQuery();
                return items.ToList();
            }
            catch (ServerException ex) when (ex.IsSPQueryThrottledException())
            {
            }

            var allItems = new List<ListItem>();
            ListItemCollectionPosition position = null;
            // Pages are sized by GetThrottlingLimitExt. The loop ends when the server returns no
            // next position.
            do
            {
                CamlQuery pageQuery = new CamlQuery();
                pageQuery.ViewXml = CamlQueryView.RecursiveAllOrderedByID(FSObjectViewFields, spCtx.GetThrottlingLimitExt()).ToString();
                pageQuery.ListItemCollectionPosition = position;
                ListItemCollection page = spList.GetItems(pageQuery);
                spCtx.Load(page);
                spCtx.ExecuteQuery();
                allItems.AddRange(page);
                position = page.ListItemCollectionPosition;
            } while (position != null);
            // The paged query read the whole list with no folder scope. Filtering by type, folder,
            // recursion and prefix, and the FileRef order, are therefore applied here.
            return CamlQueryView.ApplyFilterAndOrderManually(allItems, objType, recursive, folderServerRelativeUrl, serverRelativeNamePrefix);
        }

        /// <summary>
        /// The item at the path, with every field loaded, or null when none stands there.
        /// </summary>
        internal static ListItem GetListItemFromList(List spList, string serverRelativePath)
        {
            CamlQuery query = new CamlQuery();
            // The query is scoped to the item's parent folder, so /sites/a/Lib/x.pdf is searched
            // for in /sites/a/Lib.
            query.FolderServerRelativeUrl = PathTools.ParentPath(serverRelativePath);
            query.ViewXml = CamlQueryView.SingleItem(serverRelativePath).ToString();
            ListItemCollection items = spList.GetItems(query);
            spList.Context.Load(items);
            spList.Context.ExecuteQuery();
            return items.FirstOrDefault();
        }

        /// <summary>
        /// Sets the content type and the values, each field found by display name, else by internal
        /// name. A value that fails is left out and named in the returned text; "" when all went in.
        /// </summary>
        internal static string UpdateListItemMetadata(Web spWeb, List spList, ListItem spItem, IMetadataCollection metadata)
        {
            var errors = new List<string>();
            string contentTypeName = metadata.GetContentType();
            // An empty or null content type name leaves the item's content type as it is.
            if (!string.IsNullOrEmpty(contentTypeName))
            {
                Microsoft.SharePoint.Client.ContentType spContentType = ContentTypeTools.GetContentTypeFromCollection(spList.ContentTypes, contentTypeName);
                if (spContentType == null)
                    errors.Add("Unknown content type: " + contentTypeName);
                else
                    spItem["ContentTypeId"] = spContentType.Id.StringValue;
            }

            for (int i = 0; i < metadata.Count(); i++)
            {
                IMetadataCollectionItem value = metadata.Item(i);
                // Display name is tried first. If one field's display name equals another field's
                // internal name, the display-name match wins.
                Field spField = FieldTools.GetFieldFromCollection(spList.Fields, value.Name()) ?? FieldTools.GetFieldFromCollectionByInternalName(spList.Fields, value.Name());
                if (spField == null)
                {
                    errors.Add("Unknown field: " + value.Name());
                    continue;
                }
                // Conversion errors are caught per field, so one bad value is skipped and reported
                // while the other fields are still written.
                try
                {
                    spItem[spField.InternalName] = toSharePointValue(spField, value);
                }
                catch (Exception ex)
                {
                    errors.Add(string.Format("Invalid value of field {0}: {1}", value.Name(), ex.Message));
                }
            }
            // Update and ExecuteQuery run even when errors were collected, so whatever was set is
            // saved. A failure on the server here throws instead of being added to the error text.
            spItem.Update();
            spList.Context.ExecuteQuery();
            return string.Join("\r\n", errors);
        }

        /// <summary>
        /// Converts the item's text value to the value type the field kind expects. Parse failures
        /// throw to the per-field catch in UpdateListItemMetadata.
        /// </summary>
        private static object toSharePointValue(Field spField, IMetadataCollectionItem value)
        {
            string text = value.Value();
            switch (spField.FieldTypeKind)
            {
                case FieldType.Number:
                case FieldType.Currency:
                    return double.Parse(text, CultureInfo.InvariantCulture);
                case FieldType.Integer:
                    return int.Parse(text, CultureInfo.InvariantCulture);
                case FieldType.Boolean:
                    // "1" gives true and "0" gives false. Any other text goes to bool.Parse, so
                    // "TRUE" gives true while "yes" throws.
                    return text == "1" || (text != "0" && bool.Parse(text));
                case FieldType.DateTime:
                    // Only the sortable pattern yyyy-MM-ddTHH:mm:ss is accepted; any other layout
                    // throws.
                    return DateTime.ParseExact(text, "s", CultureInfo.InvariantCulture);
                case FieldType.URL:
                    // The text is used as both the link and its description.
                    return new FieldUrlValue() { Url = text, Description = text };
                case FieldType.Lookup:
                    // An item that already carries typed lookup values supplies them directly.
                    // Otherwise the text is decoded by LookupColumnTools.
                    ILookupValueCollection lookupValues = (value as ILookupMetadataCollectionItem)?.LookupValues ?? LookupColumnTools.DecodeValues(text);
                    FieldLookupValue[] spLookupValues = lookupValues.ToSharePoint();
                    // A single-value lookup field gets only the first value, or null when there is
                    // none.
                    return ((FieldLookup)spField).AllowMultipleValues ? (object)spLookupValues : spLookupValues.FirstOrDefault();
                case FieldType.Invalid:
                    // Taxonomy fields are recognised under FieldType.Invalid; any other Invalid
                    // field gets the raw text.
                    if (TaxonomyField.IsAnyTaxonomyField(spField))
                    {
                        ITaxonomyValueCollection termValues = (value as ITaxonomyMetadataCollectionItem)?.TaxonomyValues ?? TaxonomyTools.DecodeValues(text);
                        var spTermValues = new TaxonomyFieldValueCollection(spField.Context, null, spField);
                        // Values are passed as label|guid pairs joined by ';'. For example, labels
                        // A and B with GUIDs g1 and g2 give "A|g1;B|g2".
                        spTermValues.PopulateFromLabelGuidPairs(termValues.Cast<ITaxonomyValue>().Select(v => v.Label + "|" + v.TermGuid).StringJoin(';'));
                        // As with lookups, a single-value taxonomy field gets only the first
                        // value, or null.
                        return TaxonomyField.IsMultiTaxonomyField(spField) ? (object)spTermValues : spTermValues.FirstOrDefault();
                    }
                    return text;
                default:
                    return text;
            }
        }

        /// <summary>
        /// The metadata of the file's item under its content type's fields.
        /// </summary>
        internal static ListItemMetadata DownloadListItemMetadata(Web spWeb, string serverRelativePath, bool loadAdditionalMetadata)
        {
            // The item is reached through the file at the path, not through a list query.
            ListItem spItem = spWeb.GetFileByServerRelativeUrl(serverRelativePath).ListItemAllFields;
            spWeb.Context.Load(spItem);
            // The content type is loaded with IncludedContentTypeFields so that ContentType can
            // list its fields.
            spWeb.Context.Load(spItem.ContentType, ContentTypeTools.IncludedContentTypeFields);
            spWeb.Context.ExecuteQuery();

            ContentType contentType = new ContentType(spItem.ContentType);
            var result = new ListItemMetadata() { ContentTypeMetadata = new MetadataCollection() };
            result.ContentTypeMetadata.SetContentType(contentType.GetName());
            for (int i = 0; i < contentType.Fields().Count(); i++)
            {
                IField field = contentType.Fields().Item(i);
                object value;
                // A field missing from FieldValues leaves value null through TryGetValue, and it
                // is still added with that null.
                spItem.FieldValues.TryGetValue(field.InternalName, out value);
                result.ContentTypeMetadata.Add(field, value);
            }
            if (loadAdditionalMetadata)
            {
                // Additional metadata is built only when asked for; otherwise the field stays
                // null.
                result.AdditionalMetadata = new AdditionalMetadata(spItem, contentType);
            }
            return result;
        }

        /// <summary>
        /// Every item of the list as its ID and the value of the field.
        /// </summary>
        internal static ILookupValueCollection GetLookupValues(List spList, string fieldInternalName)
        {
            // CreateAllItemsQuery reads every item of the list in one query, with no paging.
            ListItemCollection items = spList.GetItems(CamlQuery.CreateAllItemsQuery());
            spList.Context.Load(items);
            spList.Context.ExecuteQuery();
            // Value is ToString of the field, or null when the field is empty.
            return new LookupValueCollection(items.ToList().Select(item => new LookupValue() { Id = item.Id, Value = item[fieldInternalName]?.ToString() }));
        }
    }
}
