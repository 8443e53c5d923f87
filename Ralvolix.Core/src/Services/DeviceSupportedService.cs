/*
 * Decides once, at construction, whether this phone model is supported. It blocks on the
 * downloaded whitelist, which maps model names to display strings. If that call or its use throws,
 * it falls back to a JSON list embedded in the Ralvolix.Core assembly. The outcome is stored in
 * DeviceSupported and never refreshed.
 */
using System;
using MvvmCross;
using MvvmCross.Exceptions;
using System.Linq;
using Microsoft.Extensions.Logging;
using System.IO;
using System.Reflection;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.Services;

/// <summary>
/// Pairs the support flag with the text to show for the device.
/// </summary>
public struct DeviceSupportedReturn
{
	public bool DeviceOnDownloadedList { get; set; }
	public string DeviceStringForDisplay { get; set; }

	public DeviceSupportedReturn(bool deviceDownloaded, string displayString)
	{
		DeviceOnDownloadedList = deviceDownloaded;
		DeviceStringForDisplay = displayString;
	}
}

public class DeviceSupportedService : IDeviceSupportedService
{
	private readonly ILogger<DeviceSupportedService> _logger;
	private readonly IDeviceInfo _deviceInfo;
	private readonly IWhiteListClient _whiteListClient;
	public DeviceSupportedService(ILogger<DeviceSupportedService> logger, IDeviceInfo deviceInfo, IWhiteListClient whiteListClient)
	{
		_logger = logger;
		_deviceInfo = deviceInfo;
		_whiteListClient = whiteListClient;
		// The blocking network call runs inside the constructor, so resolving this service waits
		// for it.
		DeviceSupported = CheckDeviceIsSupported();
	}

	public DeviceSupportedReturn DeviceSupported
	{
		get;
	}


	private DeviceSupportedReturn CheckDeviceIsSupported()
	{
		try
		{
			// Download from API
			var parameters = _whiteListClient.WhiteList().Result;

			var deviceList = parameters.WhiteList;

			if (deviceList.ContainsKey(_deviceInfo.Model))
			{
				// A hit returns the whitelist's display string; a miss returns the raw model name.
				return new DeviceSupportedReturn( true,  deviceList[_deviceInfo.Model]);
			}
			return new DeviceSupportedReturn(false, _deviceInfo.Model);
		}
		catch(Exception)
		{
			// Any failure, including a null response or list, switches to the bundled list.
			_logger.LogCritical("List of supported devices not downloaded");
			return BundledCheckDeviceIsSupported();
		}
	}


	private DeviceSupportedReturn BundledCheckDeviceIsSupported()
	{
		// Get list from assets.
		var resourcePath = "Ralvolix.Core.Resources.supported_devices.json";
		try
		{
			var assembly = Assembly.Load(new AssemblyName("Ralvolix.Core"));
			using var stream = assembly.GetManifestResourceStream(resourcePath);
			if (stream == null)
			{
				// A missing bundled resource counts as unsupported rather than an error.
				return new DeviceSupportedReturn(false, _deviceInfo.Model);
			}
				
			using var streamReader = new StreamReader(stream);

			var jsonRaw = streamReader.ReadToEnd();

			var deviceList = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonRaw);

			var test = deviceList.ContainsKey(_deviceInfo.Model);

			// Unlike the downloaded list, the display string here is always the raw model name.
			return new DeviceSupportedReturn(test, _deviceInfo.Model);
		}
		catch (Exception exception)
		{
			_logger.LogCritical("List of supported devices not found");
			// Errors reading the bundled list propagate out of the constructor, wrapped with the
			// resource name.
			throw exception.MvxWrap("Cannot load resource {0}", resourcePath);
		}
	}
}
