/*
 * Supplies derived models with the auto-incremented SQLite primary key, which JSON output leaves
 * out.
 */
using Newtonsoft.Json;
using SQLite;

namespace Ralvolix.Core.Models;

public class BaseDbModel
{
  [PrimaryKey]
  [AutoIncrement]
  [JsonIgnore]
  public int Id
  {
    get;
    set;
  }
}
