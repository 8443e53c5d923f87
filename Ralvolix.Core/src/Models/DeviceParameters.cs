/*
 * Maps a device model name and three mapping parameters from snake_case JSON;
 * ApplicationResultModel stores it in DeviceParametersJson.
 */
using Newtonsoft.Json;

namespace Ralvolix.Core.Models;

public class DeviceParameters
{
  [JsonProperty("model")]
  public string DeviceModel
  {
    get;
    set;
  }

  [JsonProperty("mapping_parameter_a")]
  public double A
  {
    get;
    set;
  }

  [JsonProperty("mapping_parameter_b")]
  public double B
  {
    get;
    set;
  }

  [JsonProperty("mapping_parameter_c")]
  public double C
  {
    get;
    set;
  }
}
