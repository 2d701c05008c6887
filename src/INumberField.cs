/*
 * Adds allowed maximum and minimum values to a number metadata field.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("12b95549-e1ea-4bb8-891b-cfe8752d86e5")]
  public interface INumberField : IField
  {
    [DispId(5)]
    double MaximumValue { get; set; }

    [DispId(6)]
    double MinimumValue { get; set; }
  }
}
