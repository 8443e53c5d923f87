/*
 * Describes an event by name, description, start, all-day flag and a repeat given as Interval plus
 * Frequency.
 */
using System;

namespace Ralvolix.Core.Models;

public class CalendarEvent
{
  public string Name
  {
    get;
    set;
  }

  public string Description
  {
    get;
    set;
  }

  public DateTime Start
  {
    get;
    set;
  }

  public bool AllDay
  {
    get;
    set;
  }

  public int Interval
  {
    get;
    set;
  }

  public EventFrequency Frequency
  {
    get;
    set;
  }

  /// <summary>
  /// Leaves out description and recurrence; Start is formatted with the current culture.
  /// </summary>
  public override string ToString()
  {
    return $"Name={Name}, AllDay={AllDay}, Start={Start}";
  }
}
