/*
 * Subclasses supply Check; ValidationMessage is what ValidatableObject collects when Check fails.
 */
namespace Ralvolix.Core.Validation;

public abstract class BaseValidationRule<T> : IValidationRule<T>
{
  public abstract bool Check(T value);

  public string ValidationMessage
  {
    get;
    set;
  }
}
