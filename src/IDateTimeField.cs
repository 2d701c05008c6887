/*
 * Adds a flag saying whether the date-time field holds only a date.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("5f6d3a2b-10e2-4096-92a5-b7c802dbd394")]
  public interface IDateTimeField : IField
  {
    [DispId(5)]
    bool DateOnly { get; set; }
  }
}
