/*
 * Holds a single Version string and nothing else.
 */
namespace Ralvolix.Core.Models;

public class PortalVersionModel
{
  public string Version
  {
    get;
    set;
  }
}
