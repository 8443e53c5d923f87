/*
 * Holds a single Version string, shaped like PortalVersionModel.
 */
namespace Ralvolix.Core.Models;

public class ReaderVersionModel
{
  public string Version
  {
    get;
    set;
  }
}
