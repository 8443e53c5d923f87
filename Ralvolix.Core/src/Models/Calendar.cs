/*
 * Plain data holder for a calendar's name, colour, external identifier, account name and whether
 * it and its events are editable.
 */
namespace Ralvolix.Core.Models;

public class Calendar
{
  public string Name
  {
    get;
    set;
  }

  public string Color
  {
    get;
    set;
  }

  public string ExternalID
  {
    get;
    set;
  }

  public bool CanEditCalendar
  {
    get;
    set;
  }

  public bool CanEditEvents
  {
    get;
    set;
  }

  public string AccountName
  {
    get;
    set;
  }
}
