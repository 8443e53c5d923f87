namespace Ralvolix.Core.Validation;

/// <summary>
/// A single check on a value, with the message to show when it fails.
/// </summary>
public interface IValidationRule<T>
{
    bool Check(T value);

    string ValidationMessage { get; }
}
