/*
 * Uploads results stored locally for the signed-in user and builds pagers over the server's result
 * list. UploadPendingResults runs under a one-slot semaphore, so overlapping calls wait instead of
 * uploading the same rows twice. A result is deleted locally only after its upload succeeds, so
 * failed ones stay for the next run. GetResultPager builds the first-page URL and has the IoC
 * container construct a ResultPager with it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Extensions;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Requests;
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Data;
using Ralvolix.Core.Extensions;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Microsoft.Extensions.Logging;
using MvvmCross.IoC;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.Services
{
    public class ResultService : IResultService
    {
        private readonly ILogger<ResultService> _logger;
        private readonly IMvxIoCProvider _ioc;
        private readonly IResultClient _resultClient;
        private readonly IRepository<ApplicationResultModel> _resultRepository;
        private readonly ISessionService _sessionService;
        private readonly IConnectivity _connectivity;
        /// <summary>
        /// The initial count of 1 makes this an async lock. It is released in finally, even on the
        /// early no-connection return.
        /// </summary>
        private readonly SemaphoreSlim _sync = new SemaphoreSlim(1);

        public ResultService(
            ILogger<ResultService> logger,
            IMvxIoCProvider ioc,
            IResultClient resultClient,
            IRepository<ApplicationResultModel> resultRepository,
            ISessionService sessionService,
            IConnectivity connectivity)
        {
            _logger = logger;
            _ioc = ioc;
            _resultClient = resultClient;
            _resultRepository = resultRepository;
            _sessionService = sessionService;
            _connectivity = connectivity;
        }

        public async Task UploadPendingResults()
        {
            await _sync.WaitAsync();
            try
            {
                // Connectivity is checked inside the lock, so a waiting call sees the state at the
                // moment it runs.
                if (_connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    _logger.LogWarning("No connection.  Skipping pending result upload");
                    return;
                }

                var pendingResults = await _resultRepository
                    .AsQueryable()
                    .Where(x => x.UserId == _sessionService.UserData.Id)
                    .ToListAsync();

                foreach (var result in pendingResults)
                {
                    var response = await _resultClient.Upload(new ResultUploadRequest { ResultModel = result });
                    if (response.IsError)
                    {
                        // A failed upload is skipped and kept; the loop carries on with the next
                        // result.
                        continue;
                    }

                    await _resultRepository.DeleteAsync(result);
                }
            }
            finally
            {
                _sync.Release();
            }
        }

        public ResultPager GetResultPager(int? patientId, string ordering, int? testTypeId)
        {
            var queryParams = new Dictionary<string, object>();
            // The starting request always asks for limit 5 from offset 0. The patient, ordering
            // and test type filters go through AddIfNotNull.
            queryParams.AddIfNotNull("limit", 5);
            queryParams.AddIfNotNull("offset", 0);
            queryParams.AddIfNotNull("patient_id", patientId);
            queryParams.AddIfNotNull("ordering", ordering);
            queryParams.AddIfNotNull("test_type_id", testTypeId);

            // The host comes from the session's current region, so pagers built after a region
            // change point at the new host.
            var startingUrl = (_sessionService.Region.APIHost + "/api/results/")
                .AddQueryParams(queryParams);

            var parameters = new Dictionary<string, object>
            {
                { "startingUrl", startingUrl },
            };

            // The dictionary key "startingUrl" is matched by name to a ResultPager constructor
            // parameter. Its other parameters are resolved from the container.
            return _ioc.IoCConstruct<ResultPager>(parameters);
        }
    }
}
