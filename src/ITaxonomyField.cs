using System.Runtime.InteropServices;

namespace SPConnectorLib
{
    //! Interface that represents the Taxonomy field.
    /*!
      Taxonomy field is used for Taxonomy metadata management in SharePoint. It would be easy to set the hierarchial values with automatic ids and display values using Taxonomy field. This field inherits the ILookupField and IField interface properties.
    */
    [Guid("9b86ac31-8720-4f53-93e6-42dcb5b996f7")]
    [ComVisible(true)]
    public interface ITaxonomyField : ILookupField, IField
    {
        #region Properties

        /// <summary>
        /// Get/Set the Term Set Guid of the Taxonomy field
        /// </summary>
        [DispId(8)]
        string TermSetId { get; set; }
        #endregion

    }
}
