/*
 * Pairs an optional concentration Value with a State; Above and Below each build a new result with
 * no value and that state.
 */
namespace Ralvolix.Core.Models;

public class ConcentrationResult
{
  public double? Value
  {
    get;
    set;
  }

  public ConcentrationResult.EState State
  {
    get;
    set;
  }

  public static ConcentrationResult Above
  {
    get => new ConcentrationResult { State = EState.Above };
  }

  public static ConcentrationResult Below
  {
    get => new ConcentrationResult { State = EState.Below };
  }

  public enum EState
  {
    Below,
    Valid,
    Above
  }
}
