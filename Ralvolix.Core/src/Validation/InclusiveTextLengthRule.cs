/*
 * Accepts text whose length lies within both bounds, inclusive.
 */
namespace Ralvolix.Core.Validation;

public class InclusiveTextLengthRule : BaseValidationRule<string>
{
  private readonly int _minLength;
  private readonly int _maxLength;

  public InclusiveTextLengthRule(int minLength, int maxLength)
  {
    _minLength = minLength;
    _maxLength = maxLength;
  }

  public override bool Check(string value)
  {
    // Empty text fails even when minLength is 0; with bounds 2 and 5, "ab" passes and "abcdef"
    // fails.
    if (string.IsNullOrEmpty(value))
    {
      return false;
    }

    return _minLength <= value.Length && value.Length <= _maxLength;
  }
}
