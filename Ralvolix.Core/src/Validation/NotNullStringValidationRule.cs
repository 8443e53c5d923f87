/*
 * Passes any string that is neither null nor empty; whitespace passes.
 */
namespace Ralvolix.Core.Validation;

public class NotNullStringValidationRule : BaseValidationRule<string>
{
  public override bool Check(string value)
  {
    return !string.IsNullOrEmpty(value);
  }
}
