/*
 * Finds, creates and attaches SharePoint content types through the client object model, and each
 * helper runs its own ExecuteQuery round trip so its results can be read on return. Lookups load
 * only Id, Name and Scope through the shared property list. CreateOrGetContentTypesForExport
 * searches the list, then the parent web, then the types the web inherits, and creates a
 * Document-derived web type only when none of these has the name. Adding a type to a list always
 * goes on to rewrite the list's content type order and the type's Hidden flag through
 * SetContentTypeVisibleInList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;

namespace SPConnectorLib
{
    internal static class ContentTypeTools
    {
        /// <summary>
        /// Content type id of the built-in Document type; every type made by CreateSiteContentType
        /// inherits from it.
        /// </summary>
        internal static string DocumentContentTypeId = "0x0101";
        /// <summary>
        /// Group in which CreateOrGetContentTypesForExport files the web types it has to create.
        /// </summary>
        internal static string ExportedContentTypesGroup = "RS Exported Content Types";
        /// <summary>
        /// Properties loaded by the lookup helpers below; Scope is required because
        /// GetContentTypeFromCollection orders its matches by it.
        /// </summary>
        internal static Expression<Func<Microsoft.SharePoint.Client.ContentType, object>>[] IncludedContentTypeFields =
        {
            ctype => ctype.Id,
            ctype => ctype.Name,
            ctype => ctype.Scope
        };

        /// <summary>
        /// Pairs the type on the list with the web type it belongs to; ParentWebContentType is null
        /// when the name was found only among the web's available, inherited types.
        /// </summary>
        internal struct ContentTypesForExport
        {
            public Microsoft.SharePoint.Client.ContentType ParentWebContentType;
            public Microsoft.SharePoint.Client.ContentType ListContentType;

            public ContentTypesForExport(
                Microsoft.SharePoint.Client.ContentType parentWebContentType,
                Microsoft.SharePoint.Client.ContentType listContentType
            )
            {
                ParentWebContentType = parentWebContentType;
                ListContentType = listContentType;
            }
        }

        /// <summary>
        /// Loads the standard properties and runs the query, which also sends any operation still
        /// queued on the context, such as a pending Add.
        /// </summary>
        internal static void LoadContentType(Microsoft.SharePoint.Client.ContentType spContentType)
        {
            spContentType.Context.Load(spContentType, IncludedContentTypeFields);
            spContentType.Context.ExecuteQuery();
        }

        /// <summary>
        /// Loads every type in the collection with the standard properties in one round trip.
        /// </summary>
        internal static void LoadContentTypeCollection(ContentTypeCollection spContentTypes)
        {
            spContentTypes.Context.Load(spContentTypes, cTypes => cTypes.Include(IncludedContentTypeFields));
            spContentTypes.Context.ExecuteQuery();
        }

        /// <summary>
        /// Filters on Name on the server, then among types sharing that name returns the one with
        /// the longest Scope: for scopes "/" and "/sites/a" the second wins, length 8 over 1.
        /// Returns null when no type has the name.
        /// </summary>
        internal static Microsoft.SharePoint.Client.ContentType GetContentTypeFromCollection(
            ContentTypeCollection spContentTypes,
            string contentTypeName
        )
        {
            IQueryable<Microsoft.SharePoint.Client.ContentType> spQuery = spContentTypes
                .Where(cType => cType.Name == contentTypeName)
                .Include(IncludedContentTypeFields);
            IEnumerable<Microsoft.SharePoint.Client.ContentType> spContentTypeList = spContentTypes.Context.LoadQuery(spQuery);
            spContentTypes.Context.ExecuteQuery();
            return spContentTypeList
                .OrderByDescending(contentType => contentType.Scope.Length)
                .FirstOrDefault();
        }

        /// <summary>
        /// Fetches one type by its id string with the standard properties in one round trip.
        /// </summary>
        internal static Microsoft.SharePoint.Client.ContentType GetContentTypeFromCollectionById(
            ContentTypeCollection spContentTypes,
            string contentTypeId
        )
        {
            Microsoft.SharePoint.Client.ContentType spContentType = spContentTypes.GetById(contentTypeId);
            spContentTypes.Context.Load(spContentType, IncludedContentTypeFields);
            spContentTypes.Context.ExecuteQuery();
            return spContentType;
        }

        /// <summary>
        /// Creates a web-level type in the given group, derived from Document; the Add is only
        /// queued and is sent by the ExecuteQuery inside LoadContentType, which also loads the new
        /// type's properties.
        /// </summary>
        internal static Microsoft.SharePoint.Client.ContentType CreateSiteContentType(
            Web spWeb,
            string contentTypeName,
            string group
        )
        {
            ContentTypeCreationInformation spCTypeCreationInformation = new ContentTypeCreationInformation();
            spCTypeCreationInformation.Name = contentTypeName;
            // Looked up among available types so that Document is found even when this web does
            // not define it itself.
            spCTypeCreationInformation.ParentContentType = GetContentTypeFromCollectionById(
                spWeb.AvailableContentTypes,
                DocumentContentTypeId
            );
            spCTypeCreationInformation.Group = group;
            Microsoft.SharePoint.Client.ContentType spContentType = spWeb.ContentTypes.Add(spCTypeCreationInformation);
            LoadContentType(spContentType);
            return spContentType;
        }

        /// <summary>
        /// Returns a list type named contentTypeName plus its web type, reusing existing ones
        /// before creating anything; any type it has to add to the list is made visible.
        /// </summary>
        internal static ContentTypesForExport CreateOrGetContentTypesForExport(
            List spList,
            string contentTypeName
        )
        {
            // Both lookups run first; the list match is kept and is only filled in by the branches
            // below when missing.
            Microsoft.SharePoint.Client.ContentType spListContentType = GetContentTypeFromCollection(
                spList.ContentTypes,
                contentTypeName
            );
            Microsoft.SharePoint.Client.ContentType spParentWebContentType = GetContentTypeFromCollection(
                spList.ParentWeb.ContentTypes,
                contentTypeName
            );
            // The type is defined on the parent web itself, so it is attached to the list if
            // needed and reported as the parent.
            if (spParentWebContentType != null)
            {
                if (spListContentType == null)
                {
                    spListContentType = AddContentTypeToList(
                        spParentWebContentType,
                        spList,
                        true
                    );
                }
                return new ContentTypesForExport(spParentWebContentType, spListContentType);
            }
            Microsoft.SharePoint.Client.ContentType spAvailableWebContentType = GetContentTypeFromCollection(
                spList.ParentWeb.AvailableContentTypes,
                contentTypeName
            );
            // The type is only inherited from an ancestor web, so it is attached to the list but
            // no parent web type is reported.
            if (spAvailableWebContentType != null)
            {
                if (spListContentType == null)
                {
                    spListContentType = AddContentTypeToList(
                        spAvailableWebContentType,
                        spList,
                        true
                    );
                }
                return new ContentTypesForExport(null, spListContentType);
            }
            // The name was found nowhere: create the type on the parent web, pass it through
            // FieldTools.DeleteUserCreatedFieldLinksFromContentType, then add it to the list as
            // visible.
            spParentWebContentType = CreateSiteContentType(
                spList.ParentWeb,
                contentTypeName,
                ExportedContentTypesGroup
            );
            FieldTools.DeleteUserCreatedFieldLinksFromContentType(
                spList.ParentWeb,
                spParentWebContentType,
                null,
                false
            );
            spListContentType = AddContentTypeToList(spParentWebContentType, spList, true);
            return new ContentTypesForExport(spParentWebContentType, spListContentType);
        }

        /// <summary>
        /// Takes the first id in the root folder's unique order, or in the default order when the
        /// unique order is null or empty, and re-fetches that type by id; returns null when both
        /// orders give nothing.
        /// </summary>
        internal static Microsoft.SharePoint.Client.ContentType GetDefaultContentTypeInList(List spList)
        {
            spList.Context.Load(
                spList,
                list => list.ContentTypes,
                list => list.RootFolder.UniqueContentTypeOrder,
                list => list.RootFolder.ContentTypeOrder
            );
            spList.Context.ExecuteQuery();
            ContentTypeId defaultContentTypeId = null;
            if (spList.RootFolder.UniqueContentTypeOrder != null)
            {
                defaultContentTypeId = spList.RootFolder.UniqueContentTypeOrder.FirstOrDefault();
            }
            if (defaultContentTypeId == null)
            {
                defaultContentTypeId = spList.RootFolder.ContentTypeOrder.FirstOrDefault();
            }
            if (defaultContentTypeId == null)
                return null;
            return GetContentTypeFromCollectionById(
                spList.ContentTypes,
                defaultContentTypeId.StringValue
            );
        }

        /// <summary>
        /// Adds or removes the type's id in the root folder's unique content type order and sets
        /// the type's Hidden flag to match.
        /// </summary>
        internal static void SetContentTypeVisibleInList(
            List spList,
            Microsoft.SharePoint.Client.ContentType spContentType,
            bool isVisible
        )
        {
            spList.Context.Load(
                spList,
                list => list.ContentTypes,
                list => list.RootFolder.UniqueContentTypeOrder,
                list => list.RootFolder.ContentTypeOrder
            );
            spList.Context.Load(
                spContentType,
                contentType => contentType.Id
            );
            // One round trip loads the current orders and the type id, both of which the predicate
            // and the list below need.
            spList.Context.ExecuteQuery();
            // Starts from the unique order if the folder has one, otherwise from the default
            // order, so the written result keeps the types already shown.
            List<ContentTypeId> contentTypeIds = null;
            if (spList.RootFolder.UniqueContentTypeOrder != null)
            {
                contentTypeIds = new List<ContentTypeId>(
                    spList.RootFolder.UniqueContentTypeOrder
                );
            }
            else
            {
                contentTypeIds = new List<ContentTypeId>(
                    spList.RootFolder.ContentTypeOrder
                );
            }
            // Ids are compared by their string values rather than as objects.
            Predicate<ContentTypeId> contentTypeIdFilter =
                  contentTypeId => contentTypeId.StringValue == spContentType.Id.StringValue;
            if (isVisible)
            {
                // Appends at the end only when absent, so repeated calls do not duplicate the id.
                if (contentTypeIds.FindIndex(contentTypeIdFilter) < 0)
                {
                    contentTypeIds.Add(spContentType.Id);
                }
            }
            else
            {
                // Removes every occurrence of the id; an absent id leaves the order unchanged.
                contentTypeIds.RemoveAll(contentTypeIdFilter);
            }
            // The order is always written back as a unique order, even when it was copied from the
            // default one.
            spList.RootFolder.UniqueContentTypeOrder = contentTypeIds;
            spList.RootFolder.Update();
            spContentType.Hidden = !isVisible;
            // Passing false keeps the Hidden change from being pushed to derived types; the folder
            // update and this update go out together in the next ExecuteQuery.
            spContentType.Update(false);
            spList.Context.ExecuteQuery();
        }

        /// <summary>
        /// Attaches a web type to the list, commits that, then sets the visibility of the new list
        /// copy; the list copy, not the web type, is returned.
        /// </summary>
        internal static Microsoft.SharePoint.Client.ContentType AddContentTypeToList(
            Microsoft.SharePoint.Client.ContentType spContentType,
            List spList,
            bool isVisible
        )
        {
            Microsoft.SharePoint.Client.ContentType spNewListContentType = spList.ContentTypes.AddExistingContentType(
                spContentType
            );
            spList.Update();
            // The commit comes first so that the list copy exists when SetContentTypeVisibleInList
            // loads its id.
            spList.Context.ExecuteQuery();
            SetContentTypeVisibleInList(spList, spNewListContentType, isVisible);
            return spNewListContentType;
        }
    }
}
