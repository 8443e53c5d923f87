/*
 * Patient list reply, starting as an empty list rather than null.
 */
using System.Collections.Generic;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.ApiServices.Responses
{
    public class PatientResponse : BaseResponse
    {
        public List<Patient> Patients { get; set; } = new List<Patient>();
    }
}
