using System.Collections.Generic;
using System.Threading.Tasks;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.Interfaces
{
    /// <summary>
    /// The clinic's patients in the local database, and the signed-in user's data.
    /// </summary>
    public interface IPatientService
    {
        Task SyncLocalPatients();

        /// <summary>
        /// Downloads the current user's data into the session.
        /// </summary>
        Task SyncCurrentUserInfo();

        Task<List<Patient>> GetLocalPatients();
    }
}
