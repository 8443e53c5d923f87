/*
 * Rejects empty text and any text containing a comma, period, semicolon, colon, angle bracket,
 * slash, backslash or ellipsis character.
 */
using System.Text.RegularExpressions;

namespace Ralvolix.Core.Validation;

public class SpecialCharacterValidationRule : BaseValidationRule<string>
{
  public override bool Check(string value)
  {
    if (string.IsNullOrEmpty(value))
    {
      return false;
    }

    var match = new Regex("^[^,\\.;:<>/\\\\…]*$").Match(value);
    return match.Success;
  }
}
