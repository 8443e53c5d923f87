/*
 * Root object wrapping a list of reader configurations.
 */
using System.Collections.Generic;

namespace Ralvolix.Core.Models;

public class ReaderConfigurationJsonModel
{
  public List<ReaderConfiguration> Configurations
  {
    get;
    set;
  }
}
