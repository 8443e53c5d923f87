/*
 * Accepts non-empty text made only of digits, spaces, parentheses, plus and hyphen, such as "(01)
 * 23-45".
 */
using System.Text.RegularExpressions;

namespace Ralvolix.Core.Validation;

public class SimplePhoneValidationRule : BaseValidationRule<string>
{
  public override bool Check(string value)
  {
    if (string.IsNullOrEmpty(value))
    {
      return false;
    }

    var match = new Regex("^[\\d ()+-]+$").Match(value);
    return match.Success;
  }
}
