/*
 * Plain holder for a dashboard card's title, message, image string and command flag.
 */
namespace Ralvolix.Core.Models;

public class DashboardInfo
{
  public string Title
  {
    get;
    set;
  }

  public string Message
  {
    get;
    set;
  }

  public string ImageString
  {
    get;
    set;
  }

  public bool HasCommand
  {
    get;
    set;
  }
}
