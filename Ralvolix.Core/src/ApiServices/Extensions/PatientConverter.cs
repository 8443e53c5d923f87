/*
 * Maps patient DTOs from the API onto Patient models, singly or across one page of a paginated
 * reply, copying remote id, names, user name and test types.
 */
using System.Collections.Generic;
using System.Linq;
using Ralvolix.Core.ApiServices.DTOs;
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.ApiServices.Extensions
{
    public static class PatientConverter
    {
        public static Patient FromDTO(this PatientDTO x)
        {
            {
                return new Patient()
                {
                    RemoteId = x.RemoteId,
                    UserName = x.UserName,
                    FirstName = x.FirstName,
                    LastName = x.LastName,
                    TestTypes = x.TestTypes,
                };
            }
        }
        
        
        public static List<Patient> FromDTO(this BasePaginatedModel<PatientDTO> dto)
        {
            // Results must be non-null; BasePaginatedModel leaves it null by default.
            return dto.Results.Select(x => x.FromDTO()).ToList();
        }
    }
}
