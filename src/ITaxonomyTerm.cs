using System.Runtime.InteropServices;

namespace SPConnectorLib
{
    //! Interface that represents the Term set, term and label information of the Taxonomy field
    /*!
      This interface is used to represent Term and its information. It holds Term Guid, Term name, Path and Labels.
    */
    [Guid("42605577-67f9-4bba-ac52-51c8e7e7daf3")]
    [ComVisible(true)]
    public interface ITaxonomyTerm
    {
        #region Properties

        /// <summary>
        /// Get/Set the Term Id
        /// </summary>
        [DispId(1)]
        string Id { get; set; }

        /// <summary>
        /// Get/Set the Term name
        /// </summary>
        [DispId(2)]
        string Name { get; set; }

        /// <summary>
        /// Get/Set the Term path
        /// </summary>
        [DispId(3)]
        string Path { get; set; }

        /// <summary>
        /// Get the list of labels of the term
        /// </summary>
        [DispId(4)]
        string[] Labels { get; }

        #endregion
    }
}
