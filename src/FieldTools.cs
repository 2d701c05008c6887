/*
 * Wraps SharePoint client object model calls for finding, creating and linking fields. Each lookup
 * builds a LINQ query over a field or field-link collection and runs it through LoadQuery and
 * ExecuteQuery, one server round trip per call. Field lookups prefer the match with the longest
 * Scope. The export helpers try the target's own fields first, then the web's AvailableFields, and
 * only then create a field from FieldDefinition.Create XML in ExportedFieldsGroup. The content
 * type helpers add or update field links and remove links to user-created fields. Every public
 * helper runs its own ExecuteQuery before returning.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;

namespace SPConnectorLib
{
    internal static class FieldTools
    {
        /// <summary>
        /// Passed as the group to FieldDefinition.Create, so it becomes the Group attribute of
        /// every field the export helpers create.
        /// </summary>
        internal static string ExportedFieldsGroup = "RS Exported Columns";

        /// <summary>
        /// The properties LoadField fetches. A field returned by createFieldImpl has these loaded,
        /// while fields found by the query helpers carry only what LoadQuery loaded.
        /// </summary>
        internal static Expression<Func<Field, object>>[] IncludedFieldFields = new Expression<Func<Field, object>>[] { field => field.ReadOnlyField, field => field.Hidden, field => field.FieldTypeKind, field => field.InternalName, field => field.Title, field => field.Required, field => field.Id, field => field.Scope };

        /// <summary>
        /// The ExecuteQuery also sends any changes already queued on the context, such as the add
        /// and Update in createFieldImpl, in the same round trip.
        /// </summary>
        internal static void LoadField(Field spField)
        {
            spField.Context.Load(spField, IncludedFieldFields);
            spField.Context.ExecuteQuery();
        }

        /// <summary>
        /// A title can match several fields at different levels. Ordering by Scope length,
        /// descending, picks the longest scope, e.g. a scope of length 20 wins over one of length
        /// 8. No match returns null.
        /// </summary>
        internal static Field GetFieldFromCollection(FieldCollection spFields, string fieldTitle)
        {
            var spField = from field in spFields
                          where field.Title == fieldTitle
                          select field;
            var spCtx = spFields.Context;
            var fields = spCtx.LoadQuery(spField);
            spCtx.ExecuteQuery();

            //Select field with the scope most close to current site
            return fields.OrderByDescending(field => field.Scope.Length).FirstOrDefault();
        }

        /// <summary>
        /// The FieldTypeKind filter keeps a same-titled field of another kind from being returned,
        /// so the export helpers do not reuse it.
        /// </summary>
        internal static Field GetFieldFromCollection(FieldCollection spFields, string fieldTitle, FieldType fieldType)
        {
            var spField = from field in spFields
                          where field.Title == fieldTitle && field.FieldTypeKind == fieldType
                          select field;
            var spCtx = spFields.Context;
            var fields = spCtx.LoadQuery(spField);
            spCtx.ExecuteQuery();

            //Select field with the scope most close to current site
            return fields.OrderByDescending(field => field.Scope.Length).FirstOrDefault();
        }

        /// <summary>
        /// Same longest-Scope selection, matching on internal name instead of title.
        /// </summary>
        internal static Field GetFieldFromCollectionByInternalName(FieldCollection spFields, string fieldInternalName)
        {
            var spField = from field in spFields
                          where field.InternalName == fieldInternalName
                          select field;
            var spCtx = spFields.Context;
            var fields = spCtx.LoadQuery(spField);
            spCtx.ExecuteQuery();

            //Select field with the scope most close to current site
            return fields.OrderByDescending(field => field.Scope.Length).FirstOrDefault();
        }

        /// <summary>
        /// Same longest-Scope selection, matching on Id.
        /// </summary>
        internal static Field GetFieldFromCollectionById(FieldCollection spFields, Guid id)
        {
            var spField = from field in spFields
                          where field.Id == id
                          select field;
            var spCtx = spFields.Context;
            var fields = spCtx.LoadQuery(spField);
            spCtx.ExecuteQuery();

            //Select field with the scope most close to current site
            return fields.OrderByDescending(field => field.Scope.Length).FirstOrDefault();
        }
        /// <summary>
        /// SingleOrDefault returns null when no link has this Id and throws
        /// InvalidOperationException if more than one does.
        /// </summary>
        internal static FieldLink GetFieldLinkFromCollectionById(FieldLinkCollection spFieldLinks, Guid id)
        {
            var spFieldLink = from fieldLink in spFieldLinks
                              where fieldLink.Id == id
                              select fieldLink;
            var spCtx = spFieldLinks.Context;
            var fieldLinks = spCtx.LoadQuery(spFieldLink);
            spCtx.ExecuteQuery();

            return fieldLinks.SingleOrDefault();
        }

        /// <summary>
        /// FieldLink.Name is matched against the internal name; if several match, the first
        /// returned is used.
        /// </summary>
        internal static FieldLink GetFieldLinkFromCollectionByInternalName(FieldLinkCollection spFieldLinks, string fieldInternalName)
        {
            var spFieldLink = from fieldLink in spFieldLinks
                              where fieldLink.Name == fieldInternalName
                              select fieldLink;
            var spCtx = spFieldLinks.Context;
            var fieldLinks = spCtx.LoadQuery(spFieldLink);
            spCtx.ExecuteQuery();

            return fieldLinks.FirstOrDefault();
        }

        private static Field createFieldImpl(FieldCollection spFields, IField field, string group)
        {
            // AddToNoContentType adds the field to the collection and the default view without
            // attaching it to any content type; AddOrUpdateFieldLinkInContentType does that
            // separately.
            var spField = spFields.AddFieldAsXml(FieldDefinition.Create(field, group).ToString(), addToDefaultView: true, options: AddFieldOptions.AddToNoContentType);

            //Hack to fix issue with when creating a lookup field with special characters, it ends up getting unnecessary encoded twice
            spField.Title = field.ExternalName;
            spField.Update();

            // The add, the Title update and the property load all go to the server in LoadField's
            // single ExecuteQuery.
            LoadField(spField);
            return spField;
        }

        internal static Field CreateSiteField(Web spWeb, IField field, string group)
        {
            return createFieldImpl(spWeb.Fields, field, group);
        }

        internal static Field CreateListField(List spList, IField field, string group)
        {
            return createFieldImpl(spList.Fields, field, group);
        }

        /// <summary>
        /// Returns false only when no field has the Id. A true result does not mean anything
        /// changed: the update round trip runs only when the title differs.
        /// </summary>
        internal static bool UpdateFieldTitleById(FieldCollection fields, Guid id, string title)
        {
            Field match = GetFieldFromCollectionById(fields, id);
            if (match == null)
            {
                return false;
            }

            if (match.Title != title)
            {
                match.Title = title;
                match.Update();
                match.Context.ExecuteQuery();
            }
            return true;
        }

        /// <summary>
        /// Resolution order: the web's own fields by title and type, then AvailableFields, and only
        /// when both miss, a new site field is created.
        /// </summary>
        internal static Field CreateOrGetFieldOnSiteForExport(Web spWeb, IField field)
        {
            // The internal type is mapped to the SharePoint type so that the lookups below match
            // on kind as well as title.
            var spFieldType = MetadataField.InternalFieldTypeToSpFieldType(field.Type);
            Field spField = FieldTools.GetFieldFromCollection(spWeb.Fields, field.ExternalName, spFieldType);
            if (spField == null)
            {
                Field availableField = FieldTools.GetFieldFromCollection(spWeb.AvailableFields, field.ExternalName, spFieldType);
                if (availableField == null)
                {
                    return FieldTools.CreateSiteField(spWeb, field, FieldTools.ExportedFieldsGroup);
                }
                return availableField;
            }
            else
            {
                return spField;
            }
        }

        /// <summary>
        /// A field found in the parent web's AvailableFields is returned as is. It is not added to
        /// the list here; only a newly created field is placed in the list's own Fields.
        /// </summary>
        internal static Field CreateOrGetFieldInListForExport(List spList, IField field)
        {
            var spFieldType = MetadataField.InternalFieldTypeToSpFieldType(field.Type);
            Field spField = FieldTools.GetFieldFromCollection(spList.Fields, field.ExternalName, spFieldType);
            if (spField == null)
            {
                Field availableField = FieldTools.GetFieldFromCollection(spList.ParentWeb.AvailableFields, field.ExternalName, spFieldType);
                if (availableField == null)
                {
                    return FieldTools.CreateListField(spList, field, FieldTools.ExportedFieldsGroup);
                }
                return availableField;
            }
            else
            {
                return spField;
            }
        }

        /// <param name="isHidden">The <see cref="FieldLink.Hidden"/> property is a value that specifies whether the field is hidden in the user interface.
        /// This does not apply to display forms. This property has no impact on the client object model</param>
        internal static FieldLink AddOrUpdateFieldLinkInContentType(Field spField, Microsoft.SharePoint.Client.ContentType spContentType, FieldCollection linkFieldCollection, bool isRequired, bool isHidden, bool updateChildren)
        {
            // The link is matched on the field's Id, so an existing link is reused and only its
            // flags below are changed.
            FieldLink fieldLink = FieldTools.GetFieldLinkFromCollectionById(spContentType.FieldLinks, spField.Id);
            if (fieldLink == null)
            {
                FieldLinkCreationInformation fli = new FieldLinkCreationInformation();
                fli.Field = spField;
                fieldLink = spContentType.FieldLinks.Add(fli);
            }

            // Hidden and Required are set on both new and existing links, so a call always
            // overwrites them.
            fieldLink.Hidden = isHidden;
            fieldLink.Required = isRequired;

            // With updateChildren true, the change is pushed to derived content types. The
            // ExecuteQuery then sends the link creation, the flags, the update and the Id load
            // together.
            spContentType.Update(updateChildren);
            spContentType.Context.Load(fieldLink, l => l.Id);
            spContentType.Context.ExecuteQuery();

            // A null collection skips the title sync. Otherwise the link's Id locates the field in
            // that collection, and the boolean result of that lookup is not used.
            if (linkFieldCollection != null)
            {
                //Sometimes the Title of the new field doesn't match the Title of the FieldLink. Hack to fix this.
                FieldTools.UpdateFieldTitleById(linkFieldCollection, fieldLink.Id, spField.Title);
            }

            return fieldLink;
        }

        /// <summary>
        /// Remove all fields of a SPContentType that do not have a SourceID and are not on the list internalNamesToKeep
        /// </summary>
        internal static void DeleteUserCreatedFieldLinksFromContentType(Web spWeb, Microsoft.SharePoint.Client.ContentType spContentType, string[] internalNamesToKeep, bool updateChildren)
        {
            // Loads the links so Count and each link's Id are available to the loop.
            spContentType.Context.Load(spContentType.FieldLinks);
            spContentType.Context.ExecuteQuery();

            // Walks from the last index down, so removing the link at i leaves the indices still
            // to visit unchanged.
            for (int i = spContentType.FieldLinks.Count - 1; i >= 0; i--)
            {
                //One query per field link; acceptable since a library's content type does not have many fields
                Guid fieldId = spContentType.FieldLinks[i].Id;
                var spField = from f in spWeb.AvailableFields
                              where f.Id == fieldId
                              select f;
                // Only SchemaXml and InternalName are read below. This ExecuteQuery also sends any
                // deletion queued in the previous iteration.
                var fields = spContentType.Context.LoadQuery(spField.Include(f => f.SchemaXml, f => f.InternalName));
                spContentType.Context.ExecuteQuery();
                // A link whose field is not found in AvailableFields is left in place.
                Field matchingField = fields.FirstOrDefault();

                if (matchingField != null)
                {
                    // A null keep list makes every link to a user-created field a deletion
                    // candidate.
                    if (internalNamesToKeep == null || !internalNamesToKeep.Contains(matchingField.InternalName))
                    {
                        //Example value: http://schemas.microsoft.com/sharepoint/v3
                        XAttribute sourceId = XElement.Parse(matchingField.SchemaXml).Attribute("SourceID");
                        //Remove field not on the internal list of fields to keep and were created by a user (not default or system provided fields)
                        if (sourceId != null && !sourceId.Value.StartsWith("http://schemas.microsoft.com"))
                        {
                            // Links whose field schema has no SourceID, or whose SourceID starts
                            // with the tested prefix, stay. The deletion and the content type
                            // update are only queued here.
                            spContentType.FieldLinks[i].DeleteObject();
                            spContentType.Update(updateChildren);
                        }
                    }
                }
            }
            // Sends the deletion queued by the final loop iteration, which no later in-loop query
            // picks up.
            spContentType.Context.ExecuteQuery();
        }
    }
}
