using System.Runtime.InteropServices;

namespace SPConnectorLib
{
    //! Enums used to represent Metadata field types
    [ComVisible(true)]
    public enum MetadataFieldType
    {
        //! Boolean - to replicate Boolean values
        Boolean = 0,
        //! Choice - to replicate Choice values
        Choice,
        //! Currency - to replicate Currency values
        Currency,
        //! DateTime - to replicate Date and Time values
        DateTime,
        //! Integer - to replicate Integer values
        Integer,
        //! Number - to replicate Number values        
        Number,
        //! MultiLine - to replicate MultiLine values        
        MultiLine,
        //! MultiChoice - to replicate MultiChoice values
        MultiChoice,
        //! SingleLine - to replicate SingleLine values
        SingleLine,
        //! URL - to replicate URL values
        URL,
        //! Lookup - to replicate Lookup values
        Lookup,
        //! Taxonomy - to replicate Taxonomy values
        Taxonomy,
        //! Unsupported - Unsupported Type
        Unsupported
    }

    //! Enums used to represent upload options
    [ComVisible(true)]
    public enum UploadType
    {
        //! DoNothing - do nothing if the file exists
        DoNothing = 0,
        //! OverwriteIfExists - overwrite the file if it exists
        OverwriteIfExists,
        //! IncrementMajorVersion - create a new major version
        IncrementMajorVersion,
        //! IncrementMinorVersion - create a new minor version
        IncrementMinorVersion,
        //! UseDefaultVersioningOptions - use the default versioning options
        UseDefaultVersioningOptions,
        //! ChangeFile - change the file
        ChangeFile,
        //! ShowErrorIfExists - refuse the upload if the file exists
        ShowErrorIfExists,
        //! CreateNewVersions - create a new version of an existing file
        CreateNewVersions,
        //! UpdateMetadataWithoutUpload - update the metadata of an existing file
        UpdateMetadataWithoutUpload,
        //! UpdateOnlyAdditionalMetadata - update only the additional metadata of an existing file
        UpdateOnlyAdditionalMetadata
    }

    //! Types used to represent variant type
    /*! This types are used to represent variant types. If you add new types here, you have also to change implentation of methods provided by interface IVariant */
    [ComVisible(true)]
    public enum VariantType
    {
        //! boolean
        Bool = 0,
        //! integer
        Int,
        //! long
        Long,
        //! double
        Double,
        //! string type
        String,
        //! DateTime type
        DateTime
    }

    /// <summary>
    /// Holds warning codes as fixed strings rather than display text, so callers can compare them
    /// or map them to localized messages; renaming a value changes what clients receive.
    /// </summary>
    internal static class Warning
    {
        /// <summary>
        /// Raised when the source file carries no content type; the code identifies the warning and
        /// is not an error, so the upload itself still goes ahead.
        /// </summary>
        public const string SourceFileContentTypeMissing     = "RS_WARNING_SOURCE_FILE_CONTENT_TYPE_MISSING";
        /// <summary>
        /// Raised when the link back to the source file could not be created; keep this value
        /// stable, because automation clients may match on the exact text.
        /// </summary>
        public const string SourceFileLinkNotCreated         = "RS_WARNING_SOURCE_FILE_LINK_NOT_CREATED";
    }
}
