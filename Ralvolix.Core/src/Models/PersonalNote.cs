/*
 * A dated free-text note belonging to a user, stored in SQLite through BaseDbModel.
 */
using System;

namespace Ralvolix.Core.Models;

public class PersonalNote : BaseDbModel
{
  public DateTime Date
  {
    get;
    set;
  }

  public string Note
  {
    get;
    set;
  }

  public int UserId
  {
    get;
    set;
  }
}
