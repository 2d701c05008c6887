using System.Runtime.InteropServices;

namespace SPConnectorLib
{
    //! Interface that represents a value of the Taxonomy field.
    /*!
      This interface holds the Term Guid and the Label of a taxonomy value.
    */
    [Guid("8c586726-144d-4fd0-a67b-fac7ba069edb")]
    [ComVisible(true)]
    public interface ITaxonomyValue
    {
        #region Properties

        /// <summary>
        /// Get/Set the Term Guid
        /// </summary>
        [DispId(1)]
        string TermGuid { get; set; }

        /// <summary>
        /// Get/Set the Label
        /// </summary>
        [DispId(2)]
        string Label { get; set; }

        #endregion
    }
}
