/*
 * Root object for carousel JSON: its "pages" array becomes the Pages collection.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Ralvolix.Core.Models;

public class CarouselPages
{
  [JsonProperty("pages")]
  public ObservableCollection<CarouselPageData> Pages
  {
    get;
    set;
  }
}
