/*
 * Sets up and checks a site-wide scheme for source files: a content type holding a single-line
 * path field, plus a multi-value lookup field that displays that path field.
 * EnableSourceFilesSupportOnSite must run before the list and content type methods, which look
 * these items up among the web's available types and fields and throw when they are absent. Within
 * site setup the content type and path field are created before the lookup field, because the
 * lookup names the path field. The Is methods only test whether the items are present.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;

namespace SPConnectorLib
{
    internal class SourceFilesSupport
    {
        /// <summary>
        /// Display name used both to create and to find the content type, since the lookups filter
        /// on Name.
        /// </summary>
        internal static string SourceFileContentTypeName = "RS Source File";
        internal static string SourceFileContentTypeGroup = "RS Service Content Types";
        internal static string SourceFileFieldGroup = "RS Service Fields";
        internal static string SourceFilesFieldName = "Source Files";
        /// <summary>
        /// Internal name of the lookup field; the checks and the field link lookups go by this
        /// name, not by the display name.
        /// </summary>
        internal static string SourceFilesFieldIntenalName = "RSSourceFiles";
        internal static string SourceFilePathFieldName = "Source File Path";
        /// <summary>
        /// Internal name of the path field, which is also the column the lookup field displays.
        /// </summary>
        internal static string SourceFilePathFieldIntenalName = "RSSourceFilePath";
        internal static string SourceFilesFolderName = "_Backup";

        /// <summary>
        /// Each step looks for an existing item before creating one, so repeated calls reuse what
        /// is already there.
        /// </summary>
        internal static void EnableSourceFilesSupportOnSite(Web spWeb)
        {
            createSourceFileContentType(spWeb);
            createSourceFilesField(spWeb);
        }

        /// <summary>
        /// For each list, turns on content types through ListTools, then attaches the site type as
        /// hidden if the list lacks it.
        /// </summary>
        internal static void EnableSourceFilesSupportInLists(Web spWeb, IEnumerable<List> spTargetLists)
        {
            // The site type is looked up at most once, on the first list that needs it, and reused
            // for the remaining lists.
            Microsoft.SharePoint.Client.ContentType siteContentType = null;
            foreach (List spList in spTargetLists)
            {
                ListTools.EnableContentTypesInList(spList, true);
                Microsoft.SharePoint.Client.ContentType spContentType = ContentTypeTools.GetContentTypeFromCollection(
                        spList.ContentTypes,
                        SourceFileContentTypeName
                    );
                if (spContentType == null)
                {
                    if (siteContentType == null)
                    {
                        siteContentType = ContentTypeTools.GetContentTypeFromCollection(
                            spWeb.AvailableContentTypes,
                            SourceFileContentTypeName
                        );
                    }
                    // When this throws, lists earlier in the sequence have already been changed.
                    if (siteContentType == null)
                        throw new Exception("Site is not configured for source files backup");
                    spContentType = ContentTypeTools.AddContentTypeToList(
                        siteContentType,
                        spList,
                        false
                    );
                }
                // Runs for every list, including those that already had the type, and passes the
                // path field's internal name and false.
                FieldTools.DeleteUserCreatedFieldLinksFromContentType(
                    spWeb,
                    spContentType,
                    new string[] { SourceFilePathFieldIntenalName },
                    false
                );
            }
        }

        /// <summary>
        /// Adds a link to the site lookup field to each given content type that lacks one; types
        /// that already have the link are left as they are.
        /// </summary>
        internal static void EnableSourceFilesSupportInContentTypes(
            Web spWeb,
            IEnumerable<Microsoft.SharePoint.Client.ContentType> spTargetContentTypes
        )
        {
            // Fetched at most once, and only when some type needs the link, then reused for the
            // remaining types.
            Field siteField = null;
            foreach (Microsoft.SharePoint.Client.ContentType spTargetContentType in spTargetContentTypes)
            {
                FieldLink spFieldLink = FieldTools.GetFieldLinkFromCollectionByInternalName(
                    spTargetContentType.FieldLinks,
                    SourceFilesFieldIntenalName
                );
                if (spFieldLink == null)
                {
                    if (siteField == null)
                    {
                        siteField = FieldTools.GetFieldFromCollectionByInternalName(
                            spWeb.AvailableFields,
                            SourceFilesFieldIntenalName
                        );
                    }
                    // When this throws, types earlier in the sequence may already have received
                    // the link.
                    if (siteField == null)
                        throw new Exception("Site is not configured for source files backup");
                    spFieldLink = FieldTools.AddOrUpdateFieldLinkInContentType(
                        siteField,
                        spTargetContentType,
                        null,
                        false,
                        true,
                        false
                    );
                }
            }
        }

        /// <summary>
        /// True only when both the content type and the lookup field are available to the web; the
        /// field lookup is skipped when the type is missing.
        /// </summary>
        internal static bool IsSourceFilesSupportEnabledOnSite(Web spWeb)
        {
            Microsoft.SharePoint.Client.ContentType spContentType = ContentTypeTools.GetContentTypeFromCollection(
                spWeb.AvailableContentTypes,
                SourceFileContentTypeName
            );
            if (spContentType == null)
                return false;
            Field spField = FieldTools.GetFieldFromCollectionByInternalName(
                spWeb.AvailableFields,
                SourceFilesFieldIntenalName
            );
            if (spField == null)
                return false;
            return true;
        }

        /// <summary>
        /// Looks only at the list's own types by name, so a hidden source file type still counts as
        /// enabled.
        /// </summary>
        internal static bool IsSourceFilesSupportEnabledInList(Web spWeb, List spTargetList)
        {
            Microsoft.SharePoint.Client.ContentType spContentType = ContentTypeTools.GetContentTypeFromCollection(
                spTargetList.ContentTypes,
                SourceFileContentTypeName
            );
            return spContentType != null;
        }

        /// <summary>
        /// Looks for a link to the lookup field, by internal name, among the type's field links.
        /// </summary>
        internal static bool IsSourceFilesSupportEnabledInContentType(
            Web spWeb,
            Microsoft.SharePoint.Client.ContentType spTargetContentType
        )
        {
            FieldLink spFieldLink = FieldTools.GetFieldLinkFromCollectionByInternalName(
                spTargetContentType.FieldLinks,
                SourceFilesFieldIntenalName
            );
            return spFieldLink != null;
        }

        /// <summary>
        /// Makes sure the site type exists in the service group, applies
        /// FieldTools.DeleteUserCreatedFieldLinksFromContentType with the path field name and true,
        /// then makes sure the path field exists and is linked.
        /// </summary>
        private static Microsoft.SharePoint.Client.ContentType createSourceFileContentType(Web spWeb)
        {
            Microsoft.SharePoint.Client.ContentType spContentType = ContentTypeTools.GetContentTypeFromCollection(
                spWeb.AvailableContentTypes,
                SourceFileContentTypeName
            );
            if (spContentType == null)
            {
                spContentType = ContentTypeTools.CreateSiteContentType(
                    spWeb, 
                    SourceFileContentTypeName, 
                    SourceFileContentTypeGroup
                );
            }
            FieldTools.DeleteUserCreatedFieldLinksFromContentType(
                spWeb,
                spContentType,
                new string[] { SourceFilePathFieldIntenalName },
                true
            );
            Field spFilePathField = FieldTools.GetFieldFromCollectionByInternalName(
                spWeb.AvailableFields,
                SourceFilePathFieldIntenalName
            );
            // The path field is created only when no available field has its internal name.
            if (spFilePathField == null)
            {
                SingleLineField filePathField = new SingleLineField()
                {
                    ExternalName = SourceFilePathFieldName,
                    InternalName = SourceFilePathFieldIntenalName
                };
                spFilePathField = FieldTools.CreateSiteField(
                    spWeb,
                    filePathField,
                    SourceFileFieldGroup
                );
            }
            FieldLink spFilePathFieldLink = FieldTools.GetFieldLinkFromCollectionByInternalName(
                spContentType.FieldLinks,
                SourceFilePathFieldIntenalName
            );
            // The link is added only when missing; Update(false) does not push it to list copies
            // or derived types, and ExecuteQuery commits it.
            if (spFilePathFieldLink == null)
            {
                FieldLinkCreationInformation spFilePathFieldLinkCreationInformation = new FieldLinkCreationInformation()
                {
                    Field = spFilePathField
                };
                spContentType.FieldLinks.Add(spFilePathFieldLinkCreationInformation);
                spContentType.Update(false);
                spWeb.Context.ExecuteQuery();
            }
            return spContentType;
        }

        /// <summary>
        /// Returns an existing available field unchanged, so its settings are not reapplied;
        /// otherwise creates a multi-value lookup that displays the path field, which
        /// createSourceFileContentType must already have created.
        /// </summary>
        private static Field createSourceFilesField(Web spWeb)
        {
            Field spField = FieldTools.GetFieldFromCollectionByInternalName(
                spWeb.AvailableFields,
                SourceFilesFieldIntenalName
            );
            if (spField == null)
            {
                LookupField field = new LookupField()
                {
                    ExternalName = SourceFilesFieldName,
                    InternalName = SourceFilesFieldIntenalName,
                    AllowMultipleValues = true,
                    LookupListGuid = "Self",
                    LookupFieldInternalName = SourceFilePathFieldIntenalName
                };
                spField = FieldTools.CreateSiteField(spWeb, field, SourceFileFieldGroup);
            }
            return spField;
        }
    }
}
