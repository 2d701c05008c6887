/*
 * Adds the list of allowed values to a multi-choice metadata field.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("f24682fc-9098-4807-9fd1-a1537ba33689")]
  public interface IMultiChoiceField : IField
  {
    [DispId(5)]
    string[] PossibleValues { get; set; }
  }
}
