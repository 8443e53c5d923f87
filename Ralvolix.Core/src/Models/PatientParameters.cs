/*
 * Moderate and high thresholds, kept per result in PatientParametersJson.
 */
namespace Ralvolix.Core.Models;

public class PatientParameters
{
  public double ModerateThreshold
  {
    get;
    set;
  }

  public double HighThreshold
  {
    get;
    set;
  }
}
