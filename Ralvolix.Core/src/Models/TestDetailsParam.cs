/*
 * Bundles a result model with a clinical-user flag as one parameter object.
 */
namespace Ralvolix.Core.Models;

public class TestDetailsParam
{
  public ApplicationResultModel ResultModel
  {
    get;
    set;
  }

  public bool IsClinicalUser
  {
    get;
    set;
  }
}
