/*
 * Root object for a JSON list of locally defined test types.
 */
using System.Collections.Generic;

namespace Ralvolix.Core.Models;

public class LocalMultiTestJsonDataModel
{
  public List<LocalTestTypeModel> Tests
  {
    get;
    set;
  }
}
