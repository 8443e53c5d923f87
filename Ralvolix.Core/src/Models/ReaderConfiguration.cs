/*
 * Ties a device model and reader id to an initial H factor value.
 */
namespace Ralvolix.Core.Models;

public class ReaderConfiguration
{
  public string DeviceModel
  {
    get;
    set;
  }

  public string ReaderId
  {
    get;
    set;
  }

  public double InitialHFactor
  {
    get;
    set;
  }
}
