/*
 * Keeps a local copy of the signed-in user's patients and refreshes that user's session data from
 * the server. Every query, delete and insert is scoped by the session's UserData.Id, so rows
 * stored on the device for other users are left alone. SyncLocalPatients replaces the current
 * user's rows wholesale, but only after it has internet access and a successful download. This
 * means a failed download never empties the local list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.Data;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Microsoft.Extensions.Logging;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.Services
{
    public class PatientService : IPatientService
    {
        private readonly ILogger<PatientService> _logger;
        private readonly IUserClient _userClient;
        private readonly IRepository<Patient> _patientRepository;
        private readonly IConnectivity _connectivity;
        private readonly ISessionService _sessionService;

        public PatientService(
            ILogger<PatientService> logger,
            IUserClient userClient,
            IRepository<Patient> patientRepository,
            IConnectivity connectivity,
            ISessionService sessionService)
        {
            _logger = logger;
            _userClient = userClient;
            _patientRepository = patientRepository;
            _connectivity = connectivity;
            _sessionService = sessionService;
        }

        public async Task SyncLocalPatients()
        {
            // Anything other than full internet access, including a constrained connection, skips
            // the sync.
            if (_connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                _logger.LogWarning("SyncLocalPatients: No Connection");
                return;
            }

            var response = await _userClient.GetPatients();
            if (response.IsError)
            {
                _logger.LogError("SyncLocalPatients: Failed to download patient info {Error}", response.Error);
                return;
            }

            //delete the current user's old rows as it's easier to re-insert; other users' stay
            foreach (var oldPatient in await GetLocalPatients())
            {
                await _patientRepository.DeleteAsync(oldPatient);
            }
            // The current user's rows are already gone here, so a failure part-way through the
            // inserts leaves only part of the list stored.
            foreach (var patient in response.Patients)
            {
                // Server patients are stamped with the current user's id so that GetLocalPatients
                // and GetPatient find them later.
                patient.UserId = _sessionService.UserData.Id;
                await _patientRepository.InsertAsync(patient);
            }
        }

        public async Task SyncCurrentUserInfo()
        {
            // Unlike the patient sync, this call does not check connectivity first. An error
            // response is logged, and the session data stays as it was.
            var response = await _userClient.GetCurrentUserData();
            if (response.IsError)
            {
                _logger.LogError("SyncCurrentUserInfo: Error {Error}", response.Error);
                return;
            }

            await _sessionService.UpdateUserData(response.User);
        }

        public async Task<List<Patient>> GetLocalPatients()
        {
            var patients = await _patientRepository
                .AsQueryable()
                .Where(x => x.UserId == _sessionService.UserData.Id)
                .ToListAsync();

            return patients;
        }

        public async Task<Patient> GetPatient(int patientId)
        {
            // The lookup uses the server id (RemoteId), not the local key, and is still limited to
            // the current user's rows.
            return await _patientRepository.GetAsync(x => x.RemoteId == patientId && x.UserId == _sessionService.UserData.Id);
        }
    }
}
