/*
 * Describes one stage of a test flow read from JSON. It holds text keys, a step count, optional
 * instruction pages and timer, and flags for what the stage precedes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Ralvolix.Core.ViewModels.Instructions;
using Newtonsoft.Json;

namespace Ralvolix.Core.Models;

public class StageConfig
{
  [JsonProperty("TitleKey")]
  public string TitleKey
  {
    get;
    set;
  }

  [JsonProperty("NextButtonKey")]
  public string NextButtonKey
  {
    get;
    set;
  }

  [JsonProperty("SkipButtonKey")]
  public string SkipButtonKey
  {
    get;
    set;
  }

  [JsonProperty("TotalSteps")]
  public int TotalSteps
  {
    get;
    set;
  }

  /// <summary>
  /// A null JSON value is skipped on read, and a null list is left out on write.
  /// </summary>
  [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
  public List<InstructionModel> Pages
  {
    get;
    set;
  }

  [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
  public TimerConfiguration TimerConfiguration
  {
    get;
    set;
  }

  /// <summary>
  /// Populate fills in false when the JSON omits the field, matching the DefaultValue.
  /// </summary>
  [DefaultValue(false)]
  [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
  public bool PreceedsScan
  {
    get;
    set;
  }

  [DefaultValue(false)]
  [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
  public bool PreceedsDetail
  {
    get;
    set;
  }
}
