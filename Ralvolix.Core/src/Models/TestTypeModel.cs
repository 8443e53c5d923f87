/*
 * Maps a test type from snake_case JSON: id, name, product id, moderate and high thresholds,
 * result visibility flags, a frequency given as number plus unit, and the last result date.
 * Patient stores a list of these in TestTypesJson.
 */
using System;
using Newtonsoft.Json;

namespace Ralvolix.Core.Models;

public class TestTypeModel
{
  [JsonProperty("test_type_id")]
  public int Id
  {
    get;
    set;
  }

  [JsonProperty("test_type_name")]
  public string Name
  {
    get;
    set;
  }

  [JsonProperty("test_type_product_id")]
  public string ProductId
  {
    get;
    set;
  }

  [JsonProperty("moderate_threshold")]
  public double ModerateThreshold
  {
    get;
    set;
  }

  [JsonProperty("high_threshold")]
  public double HighThreshold
  {
    get;
    set;
  }

  [JsonProperty("show_results")]
  public bool ShowResult
  {
    get;
    set;
  }

  [JsonProperty("results_blinded")]
  public bool ResultBlinded
  {
    get;
    set;
  }

  [JsonProperty("frequency_number")]
  public int FrequencyNumber
  {
    get;
    set;
  }

  [JsonProperty("frequency_unit")]
  public EventFrequency FrequencyUnit
  {
    get;
    set;
  }

  /// <summary>
  /// Nullable, so a missing or null date stays null.
  /// </summary>
  [JsonProperty("last_result_date")]
  public DateTime? LastResultDate
  {
    get;
    set;
  }
}
