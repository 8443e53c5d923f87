/*
 * Makes the same check as NotNullStringValidationRule: only null or empty fails.
 */
namespace Ralvolix.Core.Validation;

public class UsernameValidationRule : BaseValidationRule<string>
{
  public override bool Check(string value)
  {
    return !string.IsNullOrEmpty(value);
  }
}
