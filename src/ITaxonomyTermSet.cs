using System.Runtime.InteropServices;

namespace SPConnectorLib
{
    //! Interface that represents the Term set, term and label information of the Taxonomy field
    /*!
      This interface is used to represent Term set and its information. It holds Term Set Guid, Term Set name and Term Set Labels.
    */
    [Guid("7c9f3333-dee0-4981-a123-2f580a48d290")]
    [ComVisible(true)]
    public interface ITaxonomyTermSet
    {
        #region Properties

        /// <summary>
        /// Get/Set the Term Set Id
        /// </summary>
        [DispId(1)]
        string Id { get; set; }

        /// <summary>
        /// Get/Set the Term Set name
        /// </summary>
        [DispId(2)]
        string Name { get; set; }

        /// <summary>
        /// Get the list of Terms of the Term set
        /// </summary>
        [DispId(3)]
        ITaxonomyTermCollection Terms { get; }

        #endregion
    }
}
