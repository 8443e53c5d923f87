/*
 * Wraps a bindable value with its validation rules. Validate runs every rule against Value, then
 * publishes the failing messages and IsValid. The object starts valid with no errors until
 * Validate runs.
 */
using System.Collections.Generic;
using System.Linq;
using MvvmCross.ViewModels;

namespace Ralvolix.Core.Validation;

public class ValidatableObject<T> : MvxNotifyPropertyChanged
{
  private List<string> _errors;
  private bool _isValid;
  private T _value;

  public ValidatableObject()
  {
    _isValid = true;
    Validations = new List<IValidationRule<T>>();
    Errors = new List<string>();
  }

  public List<IValidationRule<T>> Validations
  {
    get;
  }

  public List<string> Errors
  {
    get => _errors;
    set => SetProperty(ref _errors, value);
  }

  public bool IsValid
  {
    get => _isValid;
    set => SetProperty(ref _isValid, value);
  }

  public T Value
  {
    get => _value;
    set => SetProperty(ref _value, value);
  }

  public bool Validate()
  {
    // Clearing first also empties the list a bound view already holds, before the new list
    // replaces it.
    Errors.Clear();
    // Every rule is checked. Messages keep the order of Validations, and an empty rule list yields
    // valid.
    var errors = Validations.Where(v => !v.Check(Value)).Select(v => v.ValidationMessage);
    Errors = errors.ToList();
    IsValid = !Errors.Any();
    return IsValid;
  }
}
