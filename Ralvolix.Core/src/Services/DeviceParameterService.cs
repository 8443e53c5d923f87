/*
 * Caches per-model device correction parameters from the API in preferences as JSON and later
 * reads out the A, B and C values for one test type. SyncDeviceParameters must have succeeded at
 * least once for GetDeviceParameters to find anything.
 */
using Ralvolix.Core.ApiServices.DTOs;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.Services;

public class DeviceParameterService : IDeviceParameterService
{
	private const string DeviceParametersKey = "DeviceParametersKey";

	private readonly ILogger<DeviceParameterService> _logger;
	private readonly IDeviceParameterClient _deviceParameterClient;
	private readonly IPreferences _preferences;
	private readonly IDeviceInfo _deviceInfo;

	public DeviceParameterService(ILogger<DeviceParameterService> logger, IDeviceParameterClient deviceParameterClient, IPreferences preferences, IDeviceInfo deviceInfo)
	{
		_logger = logger;
		_deviceParameterClient = deviceParameterClient;
		_preferences = preferences;
		_deviceInfo = deviceInfo;
	}

	public async Task SyncDeviceParameters()
	{
		var parameters = await _deviceParameterClient.GetDeviceParameters(_deviceInfo.Model);
		// An error response leaves the previously stored JSON in place.
		if(!parameters.IsError)
			_preferences.Set(DeviceParametersKey, JsonConvert.SerializeObject(parameters.DeviceParameters));
	}

	public DeviceParameters GetDeviceParameters(int testTypeId)
	{
		var listOfDeviceParameters = JsonConvert.DeserializeObject<List<DeviceParametersDTO>>(_preferences.Get(DeviceParametersKey, string.Empty));
		DeviceParameters deviceParameters;
		try
		{
			// Single throws when no set, or more than one set, lists the test type, or a set lists
			// it twice; the catch logs that and returns null.
			var parameterSet = listOfDeviceParameters.Single(x => x.TestTypes.Any(y => y.TestTypeId == testTypeId));
			var testType = parameterSet.TestTypes.Single(x => x.TestTypeId == testTypeId);
			// Only the model and A, B, C are copied.
			deviceParameters = new()
			{
				DeviceModel = parameterSet.DeviceModel,
				A = testType.A,
				B = testType.B,
				C = testType.C,
			};
		}
		catch(Exception ex)
		{
			_logger.LogError(ex, "No parameters found for test type ID: {TestTypeId}", testTypeId);
			return null;
		}
		return deviceParameters;
	}
}
