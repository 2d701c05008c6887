using System.Runtime.InteropServices;

namespace SPConnectorLib
{
    /// <summary>
    /// Interface that repesents the single line field. 
    /// Single line field is a text field that allows user to enter text with just a single line. 
    /// This would inherit the IField interface properties.
    /// </summary>
    [Guid("3697f3e8-99fa-41c5-bcbd-804d4be293d5")]
    [ComVisible(true)]
    public interface ISingleLineField : IField
    {
        #region Properties

        /// <summary>
        /// Get/Set the maximum length allowed in the single line field
        /// </summary>
        [DispId(5)]
        int MaxLength { get; set; }
        
        #endregion

    }
}
