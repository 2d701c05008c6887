/*
 * Common properties of every metadata field: internal and external names, MetadataFieldType,
 * required flag, default value, validation formula and message, and description.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("fe3872e2-25dd-4291-b1ae-b36aa571eace")]
  public interface IField
  {
    [DispId(1)]
    string InternalName { get; set; }

    [DispId(2)]
    string ExternalName { get; set; }

    [DispId(3)]
    MetadataFieldType Type { get; set; }

    [DispId(4)]
    bool Required { get; set; }

    /// <summary>
    /// IField takes DispIds 1 to 4 and 10 to 13, while derived field interfaces use 5 to 7, so new
    /// derived members must avoid 10 to 13.
    /// </summary>
    [DispId(10)]
    string DefaultValue { get; set; }

    [DispId(11)]
    string ValidationFormula { get; set; }

    [DispId(12)]
    string ValidationMessage { get; set; }

    [DispId(13)]
    string Description { get; set; }
  }
}
