/*
 * Accepts a non-empty string shaped like an email address, judged by a regular expression.
 */
using System.Text.RegularExpressions;

namespace Ralvolix.Core.Validation;

public class EmailValidationRule : BaseValidationRule<string>
{
  public override bool Check(string value)
  {
    if (string.IsNullOrEmpty(value))
    {
      return false;
    }

    var match = new Regex("^\\w+([-+.']\\w+)*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*$").Match(value);
    return match.Success;
  }
}
