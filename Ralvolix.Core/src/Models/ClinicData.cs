/*
 * Maps a clinic's snake_case JSON fields (contact telephone, contact email, address and whether
 * patients can edit their details) onto properties.
 */
using Newtonsoft.Json;

namespace Ralvolix.Core.Models;

public class ClinicData
{
  [JsonProperty("contact_tel")]
  public string ClinicNumber
  {
    get;
    set;
  }

  [JsonProperty("contact_email")]
  public string ClinicEmail
  {
    get;
    set;
  }

  [JsonProperty("address")]
  public string ClinicAddress
  {
    get;
    set;
  }

  [JsonProperty("patients_can_edit_details")]
  public bool PatientsCanEditDetails
  {
    get;
    set;
  }
}
