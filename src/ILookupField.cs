/*
 * Adds lookup settings to a field: a multi-value flag and the source list Guid and field name,
 * which GetLookupValues takes.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("3806317f-5f46-40f7-b267-7bee74554873")]
  public interface ILookupField : IField
  {
    [DispId(5)]
    bool AllowMultipleValues { get; set; }

    [DispId(6)]
    string LookupFieldInternalName { get; set; }

    [DispId(7)]
    string LookupListGuid { get; set; }
  }
}
