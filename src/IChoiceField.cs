/*
 * Adds the list of allowed values to a single-choice metadata field.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("ff67747e-640c-4552-ad6a-9d0ba6183c37")]
  public interface IChoiceField : IField
  {
    [DispId(5)]
    string[] PossibleValues { get; set; }
  }
}
