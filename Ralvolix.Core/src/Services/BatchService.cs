/*
 * Keeps a local cache of test batches for the signed-in user. SyncLocalBatches replaces the cache
 * from the API when online, tagging every batch with the current user's Id. GetLocalBatches and
 * GetBatch read from the cache filtered by that Id.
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

namespace Ralvolix.Core.Services;

public class BatchService : IBatchService
{
	private readonly ILogger<BatchService> _logProvider;
	private readonly IBatchClient _batchClient;
	private readonly IRepository<Batch> _batchRepository;
	private readonly IConnectivity _connectivity;
	private readonly ISessionService _sessionService;

	public BatchService(ILogger<BatchService> logProvider, IBatchClient batchClient,
		IRepository<Batch> batchRepository, IConnectivity connectivity, ISessionService sessionService)
	{
		_logProvider = logProvider;
		_batchClient = batchClient;
		_batchRepository = batchRepository;
		_connectivity = connectivity;
		_sessionService = sessionService;
	}

	public async Task SyncLocalBatches()
	{
		if (_connectivity.NetworkAccess != NetworkAccess.Internet)
			return;

		var response = await _batchClient.GetBatches();
		if (response.IsError)
			return;

		// Cleared only after a successful response, so offline or failed calls keep the previous
		// batches.
		await _batchRepository.DeleteAll();

		foreach (var batch in response.Batches)
		{
			_logProvider.LogDebug("Batch Downloaded: [{0}]", batch.BatchNumber);
			batch.UserId = _sessionService.UserData.Id;
			await _batchRepository.InsertAsync(batch);
		}
	}

	public async Task<List<Batch>> GetLocalBatches()
	{
		var patients = await _batchRepository.AsQueryable().Where(x => x.UserId == _sessionService.UserData.Id).ToListAsync();
		return patients;
	}

	public async Task<Batch> GetBatch(string scannedBatch)
	{
		var productId = string.Empty;
		var batchNumber = string.Empty;

		// Reader Print [eg. 123_142] [FC_2020-10]
		// deviceParam_batchParam
		if (scannedBatch.Contains("_"))
		{
			// Only the first two parts are used: "123_142" gives product "123" and batch "142",
			// "FC_2020-10" gives "FC" and "2020-10".
			var tempArray = scannedBatch.Split('_');
			productId = tempArray[0];
			batchNumber = tempArray[1];
		}

		// A scan without an underscore leaves both parts empty, so only the whole scanned text
		// equal to BatchNumber can match.
		return await _batchRepository.GetAsync(x => ((x.ProductId == productId && x.BatchNumber == batchNumber) || x.BatchNumber == scannedBatch) && x.UserId == _sessionService.UserData.Id);
	}
}
