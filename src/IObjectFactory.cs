using System.Runtime.InteropServices;

namespace SPConnectorLib
{
    //! Interface for Object factory.
    /*! This interface is basically used for creating various supporting objects. */
    [Guid("3f8c2ee5-2089-466e-abc9-3563df80a44b")]
    [ComVisible(true)]
    public interface IObjectFactory
    {
        //! Method to create metadata object.
        /*!
          \param type MetadataFieldType
          \return IField
        */
        [DispId(1)]
        IField CreateMetadataField(MetadataFieldType type);

        //! Method to create content type.
        /*!
          \param name Name of the content type
          \return IContentType
        */
        [DispId(2)]
        IContentType CreateContentType(string name);

        //! Method to create content types.
        /*! \return IContentTypes */
        [DispId(3)]
        IContentTypes CreateContentTypes();

        //! Method to create metadata collection item.
        /*!
          \param fieldName Name of the field
          \param fieldValue Value of the field
          \param type Type of the field
          \return IMetadataCollectionItem
        */
        [DispId(4)]
        IMetadataCollectionItem CreateMetadataCollectionItem(string fieldName, string fieldValue, MetadataFieldType type);

        //! Method to create lookup metadata collection.
        /*!
          \param fieldName Name of the field
          \param ids Ids of the lookup field to set as value
          \return ILookupMetadataCollectionItem
        */
        [DispId(5)]
        ILookupMetadataCollectionItem CreateLookupMetadataCollectionItem(string fieldName, int[] ids);

        //! Method to create taxonomy metadata collection item.
        /*!
          \param fieldName Name of the field
          \param termGuids term guids to set as value
          \return ITaxonomyMetadataCollectionItem
        */
        [DispId(6)]
        ITaxonomyMetadataCollectionItem CreateTaxonomyMetadataCollectionItem(string fieldName, string[] termGuids);

        //! Method to create lookup value.
        /*!
          \param id Id of the lookup field to set
          \return ILookupValue
        */
        [DispId(7)]
        ILookupValue CreateLookupValue(int id);

        //! Method to create taxonomy value.
        /*!
          \param termGuid Term Guid of the taxonomy field to set
          \return ITaxonomyValue
        */
        [DispId(8)]
        ITaxonomyValue CreateTaxonomyValue(string termGuid);
    }

}
