using System.Runtime.InteropServices;

namespace SPConnectorLib
{
    //! Interface that represents the URL field.
    /*!
      URL field is the text field that is used to display the URL in readable hyperlink. This field inherits the IField interface properties.
    */
    [Guid("68754701-f6e7-4d98-a7c0-d89b1f7e7a2b")]
    [ComVisible(true)]
    public interface IUrlField : IField
    {
        #region Properties

        /// <summary>
        /// Get/Set the Flag used to display the URL as image
        /// </summary>
        [DispId(5)]
        bool ShowAsImage { get; set; }
  
        #endregion

    }
}
