/*
 * Adds a locale id and allowed minimum and maximum values to a currency metadata field.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("7b1de609-db17-462c-92f4-1aa39c8c4dc3")]
  public interface ICurrencyField : IField
  {
    [DispId(5)]
    int LCID { get; set; }

    [DispId(6)]
    double MaxValue { get; set; }

    [DispId(7)]
    double MinValue { get; set; }
  }
}
