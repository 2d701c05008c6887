using System.Runtime.InteropServices;

namespace SPConnectorLib
{
    //! Interface that represents File metadata.
    /*! This interface holds metadata collection item that contains Taxonomy metadata information such as Field name, Field value and TaxonomyValues. */
    [Guid("06e3597d-a906-4d2f-a761-834388d2a242")]
    [ComVisible(true)]
    public interface ITaxonomyMetadataCollectionItem : IMetadataCollectionItem
    {
        //! Method to retrieve list of taxonomy values.
        /*! \return ITaxonomyValueCollection */
        [DispId(4)]
        ITaxonomyValueCollection TaxonomyValues { get; }
    }
}
