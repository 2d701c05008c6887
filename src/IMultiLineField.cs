/*
 * Adds the number of text lines to a multi-line metadata field.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("82c5ffaa-bb3c-4874-8eda-76af3cc87a60")]
  public interface IMultiLineField : IField
  {
    [DispId(5)]
    int NumberOfLines { get; set; }
  }
}
