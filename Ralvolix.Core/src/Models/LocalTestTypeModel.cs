/*
 * Extends the imported TestType with a ReaderId string.
 */
using DalvoVio.Imaging.Models;

namespace Ralvolix.Core.Models;

public class LocalTestTypeModel : TestType
{
  public string ReaderId
  {
    get;
    set;
  }
}
