/*
 * Maps each string key to its list of stage configurations.
 */
using System.Collections.Generic;

namespace Ralvolix.Core.Models;

public class TestFlowConfigurations
{
  public Dictionary<string, List<StageConfig>> TestConfigurations
  {
    get;
    set;
  }
}
